// The library's example: dotnet run --project example -- APPLICATION ACCESS_ID...
// It asks the security server on this computer about the application, with the policy names of the stand-in
// server's data file (stubs/SecurityServer/data.json), and adds an entry to the audit log.
using System;
using System.Linq;
using SecurityClient;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- APPLICATION ACCESS_ID...");
    return 2;
}
try
{
    using var client = new SecurityClient.SecurityClient();
    client.Connect(".", args[0]);
    foreach (var accessId in args.Skip(1))
        Console.WriteLine($"{accessId}: {(client.AccessPermitted(accessId) ? "permitted" : "denied")}");
    Console.WriteLine($"RequireSignature: {client.GetBooleanPolicyValue("RequireSignature")}");
    Console.WriteLine($"SessionTimeoutMinutes: {client.GetIntegerPolicyValue("SessionTimeoutMinutes")}");
    Console.WriteLine($"ReportTitle: {client.GetStringPolicyValue("ReportTitle")}");
    Console.WriteLine($"Sites: {client.GetStringPolicyValue("Sites")}");
    Console.WriteLine($"SupportContact: {client.GetStaticPolicySettingString("SupportContact")}");
    Console.WriteLine($"Signature reasons: {string.Join(", ", client.SignatureReasons)}");
    client.AddToAuditLog(new AuditLogData { Details = "The example ran." });
    Console.WriteLine($"Audit log: {client.GetInfoFromAuditLogService("GetDatabaseInformation")}");
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
