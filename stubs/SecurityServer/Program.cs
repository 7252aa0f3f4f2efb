// Starts the stand-in for the security server and the audit-log service (see StandInServer.cs):
//   SecurityServer DATA_FILE [--security-pipe NAME] [--audit-log-pipe NAME] [--no-audit-log-pipe] [--audit-log PATH]
using System;
using System.IO;
using System.Threading;
using SecurityServer;

if (args.Length == 0 || args[0].StartsWith("--"))
{
    Console.Error.WriteLine("usage: SecurityServer DATA_FILE [--security-pipe NAME] [--audit-log-pipe NAME] [--no-audit-log-pipe] [--audit-log PATH]");
    return 2;
}
var securityPipe = StandInServer.SecurityPipeName;
var auditLogPipe = StandInServer.AuditLogPipeName;
var auditLog = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), "audit.log");
for (var i = 1; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--security-pipe": securityPipe = args[++i]; break;
        case "--audit-log-pipe": auditLogPipe = args[++i]; break;
        case "--no-audit-log-pipe": auditLogPipe = null; break;
        case "--audit-log": auditLog = args[++i]; break;
        default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
    }
}

using var server = new StandInServer(StandInServer.Load(args[0]), auditLog);
server.Start(securityPipe, auditLogPipe);
Console.WriteLine($"Listening on {securityPipe}{(auditLogPipe == null ? "" : " and " + auditLogPipe)}; audit log: {Path.GetFullPath(auditLog)}");
Thread.Sleep(Timeout.Infinite);
return 0;
