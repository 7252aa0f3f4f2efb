// Stand-in for the Windows message-mode named pipe client, which does not exist off Windows.
// A pipe is a Unix domain socket named after the pipe in the temp folder; each message is sent as its
// length (4 bytes, little-endian) and its bytes, so that the reader knows where it ends.
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;

namespace System.IO.Pipes
{
    internal sealed class NamedPipeClientStream : IDisposable
    {
        private readonly string _serverName;
        private readonly string _path;
        private Socket _socket;
        private NetworkStream _stream;
        private int _unread; // bytes of the current message not read yet

        public NamedPipeClientStream(string serverName, string pipeName, PipeDirection direction, PipeOptions options, TokenImpersonationLevel impersonationLevel)
            : this(serverName, pipeName, direction)
        {
        }

        public NamedPipeClientStream(string serverName, string pipeName, PipeDirection direction)
        {
            _serverName = serverName;
            _path = Path.Combine(Path.GetTempPath(), pipeName);
        }

        public PipeTransmissionMode ReadMode { get; set; }

        public bool IsConnected => _socket != null && !(_socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0);

        public bool IsMessageComplete => _unread == 0;

        public void Connect(int timeout)
        {
            if (!(_serverName == "." || _serverName == "localhost" || string.Equals(_serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
                throw new IOException("The network path was not found.");

            var deadline = Environment.TickCount64 + timeout;
            while (true)
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    socket.Connect(new UnixDomainSocketEndPoint(_path));
                    _socket = socket;
                    _stream = new NetworkStream(socket);
                    return;
                }
                catch (SocketException)
                {
                    socket.Dispose();
                    if (Environment.TickCount64 >= deadline)
                        throw new TimeoutException();
                    Thread.Sleep(20);
                }
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_unread == 0)
            {
                var length = new byte[4];
                if (_stream.ReadAtLeast(length, 4, false) < 4)
                    return 0; // the server closed the pipe
                _unread = BitConverter.ToInt32(length);
            }
            var read = _stream.Read(buffer, offset, Math.Min(count, _unread));
            _unread = read == 0 ? 0 : _unread - read; // a pipe closed inside a message ends it
            return read;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(BitConverter.GetBytes(count));
            _stream.Write(buffer, offset, count);
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _socket?.Dispose();
            _socket = null;
        }
    }
}
