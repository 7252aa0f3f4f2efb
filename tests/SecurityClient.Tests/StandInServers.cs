using System;
using System.IO;
using SecurityServer;

namespace SecurityClient.Tests
{
    /// <summary>
    /// The stand-in servers that the tests talk to, with their pipes in a folder of their own: one with the
    /// audit-log pipe, one without it on the default security pipe name, and one whose audit-log service is
    /// not running.
    /// </summary>
    public sealed class StandInServers : IDisposable
    {
        public const string WithAuditLogPipe = "TestSecurity";
        public const string AuditLogPipe = "TestAuditLog";
        public const string NoAuditLogService = "TestNoAuditLogService";
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StandInServer[] _servers;

        public StandInServers()
        {
            // The pipes live in the temp folder, so this keeps them apart from any other server's.
            Environment.SetEnvironmentVariable("TMPDIR", Folder);
            var data = StandInServer.Load("data.json");
            var stopped = StandInServer.Load("data.json");
            stopped.Services["BrimerelAuditLogService"] = new ServiceData(ServiceState.NotRunning, 0);
            _servers = new[]
            {
                new StandInServer(data, DirectLog), new StandInServer(data, RelayLog), new StandInServer(stopped, RelayLog)
            };
            _servers[0].Start(WithAuditLogPipe, AuditLogPipe);
            _servers[1].Start(StandInServer.SecurityPipeName, null);
            _servers[2].Start(NoAuditLogService, null);
        }

        public string DirectLog => Path.Combine(Folder, "direct.log");
        public string RelayLog => Path.Combine(Folder, "relay.log");

        public void Dispose()
        {
            foreach (var server in _servers)
                server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
