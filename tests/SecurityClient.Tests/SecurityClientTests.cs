using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Newtonsoft.Json;
using SecurityServer;
using Xunit;
using static SecurityClient.Tests.StandInServers;

namespace SecurityClient.Tests
{
    public class SecurityClientTests : IClassFixture<StandInServers>
    {
        private readonly StandInServers _servers;

        public SecurityClientTests(StandInServers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Exists only to call the base constructor that takes both pipe names and a timeout, which
        /// points a client at the fixture's pipes.
        /// </summary>
        private sealed class TestClient : SecurityClient
        {
            public TestClient(string securityPipeName, string auditLogPipeName, int timeout)
                : base(securityPipeName, auditLogPipeName, timeout)
            {
            }
        }

        /// <summary>A client connected to the server with the audit-log pipe, or to the one without it.</summary>
        private static TestClient Connected(string application = "TestApp", bool relay = false)
        {
            // "NoAuditLogPipe" has no listener, so the relay client reaches the audit-log service
            // only through the security server; the short timeout keeps attempts at that pipe
            // quick.
            var client = relay
                ? new TestClient(StandInServer.SecurityPipeName, "NoAuditLogPipe", 100)
                : new TestClient(WithAuditLogPipe, AuditLogPipe, 1000);
            client.Connect(".", application);
            return client;
        }

        [Fact]
        public void ConnectChecksTheAuditLogServiceAndKeepsToOneServer()
        {
            using (var client = Connected())
            {
                // The exception carries the name of the first connection. Reconnecting with the
                // computer's name is accepted because it is equivalent to ".".
                Assert.Equal(".", Assert.Throws<AlreadyConnectedToServerException>(() => client.Connect("otherhost", "TestApp")).ServerName);
                client.Connect(Environment.MachineName, "TestApp");
                Assert.True(client.AccessPermitted("Open"));
            }
            using (var client = new TestClient(NoAuditLogService, "NoAuditLogPipe", 100))
                Assert.IsType<RequiredServiceNotRunningException>(Assert.Throws<ApplicationException>(() => client.Connect(".", "TestApp")).InnerException);
            using (var client = new TestClient("NobodyListens", "NoAuditLogPipe", 100))
                Assert.IsType<TimeoutException>(Assert.Throws<ApplicationException>(() => client.Connect(".", "TestApp")).InnerException);
            using (var client = new TestClient(WithAuditLogPipe, AuditLogPipe, 100))
                Assert.Throws<NotConnectedException>(() => client.AccessPermitted("Open"));
        }

        [Fact]
        public void VerifySecurityServerNameNeedsAListeningLocalServer()
        {
            var client = new SecurityClient();
            client.VerifySecurityServerName(".");
            Assert.Throws<IOException>(() => client.VerifySecurityServerName("remotehost"));
        }

        [Fact]
        public void CheckServiceStatusThrowsForEveryStateButRunning()
        {
            using var client = Connected();
            client.CheckServiceStatus("BrimerelAuditLogService");
            // "Unlisted" is absent from the services table, so the server answers NotInstalled
            // with code 1060. The other states and codes come from the data file.
            var notInstalled = Assert.Throws<ServiceNotInstalledException>(() => client.CheckServiceStatus("Unlisted"));
            Assert.Equal(("Unlisted", 1060u), (notInstalled.ServiceName, notInstalled.ErrorCode));
            Assert.Equal("Stopped", Assert.Throws<RequiredServiceNotRunningException>(() => client.CheckServiceStatus("Stopped")).ServiceName);
            var silent = Assert.Throws<ServiceNotCommunicatingException>(() => client.CheckServiceStatus("Silent"));
            Assert.Equal(("Silent", 1053u), (silent.ServiceName, silent.ErrorCode));
            var hidden = Assert.Throws<UnableToQueryServiceException>(() => client.CheckServiceStatus("Hidden"));
            Assert.Equal(("Hidden", 5u), (hidden.ServiceName, hidden.ErrorCode));
        }

        [Fact]
        public void AccessPermittedAnswersFromTheApplicationsAccessIds()
        {
            using (var client = Connected())
            {
                Assert.True(client.AccessPermitted("Open"));
                Assert.False(client.AccessPermitted("Delete"));
                Assert.Equal("Missing", Assert.Throws<RequestedIdNotFoundException>(() => client.AccessPermitted("Missing")).AccessId);
            }
            using (var client = Connected("OtherApp"))
                Assert.Throws<UnknownApplicationException>(() => client.AccessPermitted("Open"));
        }

        [Fact]
        public void PolicyValuesAreReadByTheirType()
        {
            using var client = Connected();
            Assert.True(client.GetBooleanPolicyValue("Flag"));
            Assert.Equal(42, client.GetIntegerPolicyValue("Count"));
            Assert.Equal("Test title", client.GetStringPolicyValue("Title"));
            Assert.Equal("a;b", client.GetStringPolicyValue("Rows"));
            Assert.Equal("Desk 7", client.GetStaticPolicySettingString("Contact"));
            // The server sends each policy's type with its value, so reading a policy as the wrong
            // type gives an ArgumentException.
            Assert.Throws<ArgumentException>(() => client.GetBooleanPolicyValue("Count"));
            Assert.Throws<ArgumentException>(() => client.GetIntegerPolicyValue("Flag"));
            Assert.Throws<ArgumentException>(() => client.GetStringPolicyValue("Count"));
            Assert.Throws<ArgumentException>(() => client.GetStaticPolicySettingString("Limit"));
        }

        [Fact]
        public void SignatureReasonsAreTheApplicationsInOrder()
        {
            using var client = Connected();
            // The order comes from the application's list of signature meanings, which the client
            // fetches by count and then by index.
            Assert.Equal(new[] { "Reviewed", "Approved", "Rejected" }, client.SignatureReasons);
        }

        [Fact]
        public void AddToAuditLogLogsUnderTheConnectedApplicationOnBothPaths()
        {
            foreach (var (relay, log) in new[] { (false, _servers.DirectLog), (true, _servers.RelayLog) })
            {
                using var client = Connected(relay: relay);
                // Application is set to "Other" here, yet the entry is logged under the connected
                // "TestApp".
                client.AddToAuditLog(new AuditLogData { Application = "Other", Details = $"relayed: {relay}" });
                // The server appends one JSON object per line, so the newest entry is the file's
                // last line.
                var entry = JsonDocument.Parse(File.ReadLines(log).Last()).RootElement;
                Assert.Equal("TestApp", entry.GetProperty("Application").GetString());
                Assert.Equal($"relayed: {relay}", entry.GetProperty("Details").GetString());
            }
        }

        [Fact]
        public void AuditLogServiceInfoGoesThroughBothPaths()
        {
            // The server stores only a JSON object that has a TimeStamp property and refuses
            // anything else.
            var entry = JsonConvert.SerializeObject(new AuditLogData { Application = "TestApp" });
            using (var client = Connected())
            {
                client.SendInfoToAuditLogService("AddLogEntryFromJSON", entry);
                // The direct reply keeps the service's "True" flag before the log path and line
                // count. The count is read after the entry above was added.
                Assert.Equal($"True\t{_servers.DirectLog}\t{File.ReadLines(_servers.DirectLog).Count()}",
                    client.GetInfoFromAuditLogService("GetDatabaseInformation"));
                Assert.Throws<ApplicationException>(() => client.SendInfoToAuditLogService("Unknown", "info"));
            }
            using (var client = Connected(relay: true))
            {
                client.SendInfoToAuditLogService("AddLogEntryFromJSON", entry);
                // The relay strips that flag. An unknown Get command comes back as
                // InvalidParameter and surfaces as an ArgumentException, while an unknown Send
                // command fails with an ApplicationException on both paths.
                Assert.Equal($"{_servers.RelayLog}\t{File.ReadLines(_servers.RelayLog).Count()}",
                    client.GetInfoFromAuditLogService("GetDatabaseInformation"));
                Assert.Throws<ApplicationException>(() => client.SendInfoToAuditLogService("Unknown", "info"));
                Assert.Throws<ArgumentException>(() => client.GetInfoFromAuditLogService("Unknown"));
            }
        }
    }
}
