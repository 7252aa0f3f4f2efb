// Stand-in for the two servers that the library talks to, the security server and the audit-log service,
// which can't be had here. It listens on the stand-in pipes of stubs/Pipes (a Unix domain socket named after
// the pipe in the temp folder, each message its length in 4 bytes, little-endian, and its bytes) and answers
// from the tables of a JSON data file; the audit-log service appends its entries to a file, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using SecurityClient;
using SecurityInterfaces;

namespace SecurityServer
{
    /// <summary>The server's tables: applications by name, and services by name.</summary>
    public record ServerData(Dictionary<string, ApplicationData> Applications, Dictionary<string, ServiceData> Services);

    /// <summary>An application's access IDs (permitted or not), policies, static policies and signature meanings.</summary>
    public record ApplicationData(Dictionary<string, bool> AccessIds, Dictionary<string, PolicyData> Policies,
        Dictionary<string, PolicyData> StaticPolicies, List<string> SignatureMeanings);

    /// <summary>A policy's type and its value, as the text that the client parses.</summary>
    public record PolicyData(ISecurityClient.PolicyType Type, string Value);

    /// <summary>A service's state and error code.</summary>
    public record ServiceData(ServiceState State, uint ErrorCode);

    /// <summary>
    /// Serves the security pipe and, where it is given one, the audit-log pipe, each connection until the client
    /// closes it.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>The pipe names that SecurityClient's parameterless constructor uses.</summary>
        public const string SecurityPipeName = "BrimerelSecurityPipe";
        public const string AuditLogPipeName = "BrimerelAuditEventWriterPipeU";
        private const string Delimiter = "\t";
        private const uint ServiceDoesNotExist = 1060;
        private static readonly JsonSerializerOptions LogLineOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly ServerData _data;
        private readonly string _auditLogPath;
        private readonly object _auditLogLock = new();
        private readonly List<(Socket Listener, string Path)> _pipes = new();

        public StandInServer(ServerData data, string auditLogPath)
        {
            _data = data;
            _auditLogPath = Path.GetFullPath(auditLogPath);
        }

        public static ServerData Load(string dataFile) =>
            JsonSerializer.Deserialize<ServerData>(File.ReadAllText(dataFile),
                new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });

        /// <summary>Listens on the security pipe and, unless its name is null, on the audit-log pipe.</summary>
        public void Start(string securityPipeName, string auditLogPipeName)
        {
            Listen(securityPipeName, global::SecurityClient.SecurityClient.Encoding, HandleSecurityRequest);
            if (auditLogPipeName != null)
                Listen(auditLogPipeName, Encoding.Unicode, HandleAuditLogRequest);
        }

        public void Dispose()
        {
            foreach (var (listener, path) in _pipes)
            {
                listener.Dispose();
                File.Delete(path);
            }
        }

        private string[] HandleSecurityRequest(string[] request)
        {
            var command = (CommandID)int.Parse(request[0]);
            if (command == CommandID.CheckServiceStatus)
                return _data.Services.TryGetValue(request[1], out var service)
                    ? Reply(service.State, request[1], service.ErrorCode)
                    : Reply(ServiceState.NotInstalled, request[1], ServiceDoesNotExist);
            if (command == CommandID.GetInfoFromAuditLogService)
            {
                var info = HandleAuditLogRequest(request[1..]);
                return info[0] == bool.TrueString
                    ? Reply(Response.Success, string.Join(Delimiter, info.Skip(1)))
                    : Reply(Response.InvalidParameter);
            }
            if (command == CommandID.SendInfoUsingAuditLogService)
                return Reply(Response.Success, string.Join(Delimiter, HandleAuditLogRequest(request[1..])));

            var isAppCommand = command is CommandID.AccessCheckByName or CommandID.GetPolicyByName
                or CommandID.GetAppStaticPolicy or CommandID.GetSigMeaningCount or CommandID.GetSigMeaning;
            if (!isAppCommand)
                return Reply(Response.NotSupported);
            if (!_data.Applications.TryGetValue(request[1], out var app))
                return Reply(Response.AppNotDefined);
            switch (command)
            {
                case CommandID.AccessCheckByName:
                    return app.AccessIds.TryGetValue(request[2], out var permitted)
                        ? Reply(Response.Success, permitted ? Response.Success : Response.AccessDenied)
                        : Reply(Response.AccessIDNotFound);
                case CommandID.GetSigMeaningCount:
                    return Reply(Response.Success, app.SignatureMeanings.Count);
                case CommandID.GetSigMeaning:
                    var index = int.Parse(request[2]);
                    return index >= 0 && index < app.SignatureMeanings.Count
                        ? Reply(Response.Success, app.SignatureMeanings[index])
                        : Reply(Response.BadArguments);
                default:
                    var policies = command == CommandID.GetPolicyByName ? app.Policies : app.StaticPolicies;
                    return policies.TryGetValue(request[2], out var policy)
                        ? Reply(Response.Success, policy.Value, request[2], policy.Type)
                        : Reply(Response.AccessIDNotFound);
            }
        }

        private string[] HandleAuditLogRequest(string[] request)
        {
            switch (request[0])
            {
                case nameof(AuditLogServiceCommandID.AddLogEntryFromJSON):
                    try
                    {
                        using var entry = JsonDocument.Parse(request[1]);
                        if (entry.RootElement.ValueKind != JsonValueKind.Object ||
                            !entry.RootElement.TryGetProperty(nameof(IAuditLogData.TimeStamp), out _))
                            throw new FormatException("The JSON is not an audit log entry.");
                        lock (_auditLogLock)
                            File.AppendAllText(_auditLogPath, JsonSerializer.Serialize(entry.RootElement, LogLineOptions) + "\n");
                    }
                    catch (Exception e)
                    {
                        return Reply(bool.FalseString, e.Message);
                    }
                    return Reply(bool.TrueString);
                case nameof(AuditLogServiceCommandID.GetDatabaseInformation):
                    lock (_auditLogLock)
                        return Reply(bool.TrueString, _auditLogPath,
                            File.Exists(_auditLogPath) ? File.ReadLines(_auditLogPath).Count() : 0);
                default:
                    return Reply(bool.FalseString, $"The audit-log service does not know the command {request[0]}.");
            }
        }

        /// <summary>The reply's fields; a code of the library's enums is sent as its number.</summary>
        private static string[] Reply(params object[] fields) =>
            fields.Select(field => field is Enum code ? code.ToString("D") : field.ToString()).ToArray();

        private void Listen(string pipeName, Encoding encoding, Func<string[], string[]> handle)
        {
            var path = Path.Combine(Path.GetTempPath(), pipeName);
            File.Delete(path); // left behind by a server that was stopped
            var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixDomainSocketEndPoint(path));
            listener.Listen();
            _pipes.Add((listener, path));
            _ = AcceptAsync(listener, encoding, handle);
        }

        private static async Task AcceptAsync(Socket listener, Encoding encoding, Func<string[], string[]> handle)
        {
            while (true)
                _ = ServeAsync(await listener.AcceptAsync(), encoding, handle);
        }

        private static async Task ServeAsync(Socket client, Encoding encoding, Func<string[], string[]> handle)
        {
            await using var stream = new NetworkStream(client, true);
            var length = new byte[4];
            while (await stream.ReadAtLeastAsync(length, 4, false) == 4)
            {
                var request = new byte[BitConverter.ToInt32(length)];
                await stream.ReadExactlyAsync(request);
                var reply = handle(encoding.GetString(request).TrimEnd('\0').Split(Delimiter));
                var message = encoding.GetBytes(string.Join(Delimiter, reply) + "\0");
                await stream.WriteAsync(BitConverter.GetBytes(message.Length));
                await stream.WriteAsync(message);
            }
        }
    }
}
