using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SecurityClient.Properties;
using SecurityInterfaces;

namespace SecurityClient
{
    /// <summary>
    /// A helper class that encapsulates the messages sent from clients to the BrimerelSecurityServer
    /// as well as the messages returned to the client from the server
    /// </summary>
    internal enum CommandID
    {
        /// <summary>
        /// Get a list of domains and their IDs from security database
        /// </summary>
        EnumerateDomains,
        /// <summary>
        /// Get the full name from the security database based on a username or report an error if full name not available
        /// </summary>
        GetUsersFullName,
        /// <summary>
        /// Get the date and time from the server 
        /// </summary>
        GetNetworkDateAndTime,
        /// <summary>
        /// Check the specific access server security to see if the controlled access is permitted 
        /// </summary>
        AccessCheck,
        /// <summary>
        /// Return the specified policy setting from the security database 
        /// </summary>
        GetPolicySetting,
        /// <summary>
        /// Add an entry to the audit log
        /// </summary>
        LogEvent,
        /// <summary>
        /// Return the number of signature meanings in the system database 
        /// </summary>
        GetSigMeaningCount,
        /// <summary>
        /// Retrieve the specified signature meaning string from the system database 
        /// </summary>
        GetSigMeaning,
        /// <summary>
        /// Call to force an update of the database connection 
        /// </summary>
        UpdateDatabase,
        /// <summary>
        /// returns false to indicate we are not the system admnin 
        /// </summary>
        IsCurrentUser,
        /// <summary>
        /// Check the specified access ID Name in the access table to see if access permitted based upon the * users, * groups, * domains credentials
        /// </summary>
        AccessCheckByName,
        /// <summary>
        /// Return the count of the number of access in the list
        /// </summary>
        GetAccessCount,
        /// <summary>
        /// Get the access entry and optionally check its security based on indexed ID
        /// </summary>
        GetAccessAndCheck,
        /// <summary>
        /// Retrieve the specifed policy setting from the system database based on the indexed number
        /// </summary>
        GetPolicyCount,
        /// <summary>
        /// Tell the security server to create a table of applications that are going to use security
        /// </summary>
        CreateAppAuditReg,
        /// <summary>
        /// Retrieve the policy setting by name from the system database
        /// </summary>
        GetPolicyByName,
        /// <summary>
        /// Retrieve the static app policy by name from the system database
        /// </summary>
        GetStaticPolicy,
        /// <summary>
        /// Retrieve the number of datafiles available
        /// </summary>
        GetDatafileCount,
        /// <summary>
        /// Request the Indexed server datafile
        /// </summary>
        GetDatafile,
        /// <summary>
        /// Query for the index of a previously created Event Log Record
        /// </summary>
        FindEventLogRecord,
        /// <summary>
        /// Retrieve the static application policy settings
        /// </summary>
        GetAppStaticPolicy,
        /// <summary>
        /// Add an entry to the new audit log
        /// </summary>
        NewLogEvent,
        /// <summary>
        /// Check the specific access server security to see if the controlled access is permitted 
        /// </summary>
        CheckLogEvent,
        /// <summary>
        /// Check to see if the function is excluded from logging 
        /// </summary>
        ChkFnLogExcludeList,
        /// <summary>
        /// Add the function to the excluded from log list 
        /// </summary>
        AddFnLogExcludeList,
        /// <summary>
        /// Delete the function from the excluded from log list 
        /// </summary>
        DelFnLogExcludeList,
        /// <summary>
        /// Check to see if the required service is actively running
        /// </summary>
        CheckServiceStatus,
        /// <summary>
        /// Call GetInfoFromAuditLogService on the server
        /// </summary>
        GetInfoFromAuditLogService,
        /// <summary>
        /// Call SendInfoToAuditLogService on the server
        /// </summary>
        SendInfoUsingAuditLogService,
        /// <summary>
        /// Call AddLogEntryFromJSON on the server
        /// </summary>
        AddAuditLogEntry,
    };

    /// <summary>
    /// A helper class that contains the list of all valid response strings from the service.
    /// </summary>
    internal enum Response
    {
        /// <summary>
        /// Command processed successfully
        /// </summary>
        Success = 0,

        /// <summary>
        /// Security Violation
        /// </summary>
        AccessDenied = 5,

        /// <summary>
        /// API Set not yet supported
        /// </summary>
        NotSupported = 50,

        /// <summary>
        /// A parameter was missing or wrong
        /// </summary>
        InvalidParameter = 87,

        /// <summary>
        /// Bad arguments
        /// </summary>
        BadArguments = 160,

        /// <summary>
        /// The server not yet initialized by app
        /// </summary>
        DatabaseNotInitialized = 0x20000018,

        /// <summary>
        /// The requested access id not found in DB
        /// </summary>
        AccessIDNotFound = 0x20000019,

        /// <summary>
        /// The requested app variable not defined %d
        /// </summary>
        AppNotDefined = 0x2000002A
    };

    /// <summary>
    /// A helper class that contains the list of all valid commands from client to service that are made using the AuduotLogPipe
    /// </summary>
    internal enum AuditLogServiceCommandID
    {
        /// <summary>
        /// Get Database Information
        /// </summary>
        GetDatabaseInformation,
        /// <summary>
        /// Get Audit Log Service Version
        /// </summary>
        GetAuditLogServiceVersion,
        /// <summary>
        /// Update User Preference
        /// </summary>
        UpdateUserPreference,
        /// <summary>
        /// Add Comment
        /// </summary>
        AddComment,
        /// <summary>
        /// Set Configuration
        /// </summary>
        SetConfiguration,
        /// <summary>
        /// Add Log Entry
        /// </summary>
        AddLogEntry,
        /// <summary>
        /// Test Database Connection
        /// </summary>
        TestDatabaseConnection,
        /// <summary>
        /// Add SQLite User
        /// </summary>
        AddSqLiteUser,
        /// <summary>
        /// Remove SQLite User
        /// </summary>
        RemoveSqLiteUser,
        /// <summary>
        /// Add Report to the Database
        /// </summary>
        AddReportToDatabase,
        /// <summary>
        /// Add Update Report in the Database
        /// </summary>
        UpdateReportInDatabase,
        /// <summary>
        /// Add an audit log entry using the JSON string representation of the IAuditLogData interface.
        /// </summary>
        AddLogEntryFromJSON,
    };

    /// <summary>
    /// A service state that can be returned when querying the service status of a service.
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// The service state cannot be queried at all because some system issue.
        /// </summary>
        CannotQuery = -1,

        /// <summary>
        /// The service is not installed on this computer.
        /// </summary>
        NotInstalled = -2,

        /// <summary>
        /// The service is installed, but not running.
        /// </summary>
        NotRunning = -3,

        /// <summary>
        /// The service is installed and running, but not communicating so we think it may be going or coming.
        /// </summary>
        NotCommunicating = -4,

        /// <summary>
        /// The service is installed, running, and we know it's communicating.  That's the ticket we want.
        /// </summary>
        Running = 1
    }

    /// <inheritdoc cref="ISecurityClient"/>
    public class SecurityClient : ISecurityClient, IDisposable
    {
        /// <summary>
        /// Fields are joined and split on tabs, so an argument or reply value containing a tab is
        /// split into extra fields and shifts every later index.
        /// </summary>
        private const string DELIMITER = "\t";
        private const string SECURITY_PIPE_NAME = "BrimerelSecurityPipe";
        private const string DATABASE_PIPE_NAME = "BrimerelAuditEventWriterPipeU";
        /// <summary>
        /// Used both for the pipe connect timeout in Connect and in VerifySecurityServerName.
        /// </summary>
        private const int DEFAULT_CONNECTION_TIMEOUT = 5 * 1000; // 5 seconds

        /// <summary>
        /// Specifies the recommended encoding for converting between strings and the octet stream using a pipe.
        /// </summary>
        protected internal static readonly Encoding Encoding = Encoding.GetEncoding(0); // use the current code page
        private readonly string _securityPipeName;
        private readonly string _databasePipeName;
        private readonly int _timeout;
        private string _applicationName;
        private NamedPipeClientStream _clientSecurityStream;
        private NamedPipeClientStream _clientDatabaseStream;
        private string _serverName;

        /// <inheritdoc />
        public SecurityClient() : this(SECURITY_PIPE_NAME, DATABASE_PIPE_NAME, DEFAULT_CONNECTION_TIMEOUT)
        {
        }

        /// <summary>
        /// Initialize a security client
        /// </summary>
        /// <param name="securityPipeName">The name of the security pipe</param>
        /// <param name="timeout">The amount of time to wait to the server to respond.</param>
        protected internal SecurityClient(string securityPipeName, int timeout) : this(securityPipeName, DATABASE_PIPE_NAME, timeout)
        {
        }

        /// <summary>
        /// Initialize a security client
        /// </summary>
        /// <param name="securityPipeName">The name of the security pipe</param>
        /// <param name="databasePipeName">The name of the database pipe</param>
        /// <param name="timeout">The amount of time to wait to the server to respond.</param>
        protected internal SecurityClient(string securityPipeName, string databasePipeName, int timeout)
        {
            // Pipe names are required up front because Connect uses them without checking them
            // again.
            _securityPipeName = securityPipeName ?? throw new ArgumentNullException(nameof(securityPipeName));
            _databasePipeName = databasePipeName ?? throw new ArgumentNullException(nameof(databasePipeName));
            _timeout = timeout;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Both pipes may still be null here if Connect was never called.
            _clientSecurityStream?.Dispose();
            _clientDatabaseStream?.Dispose();
        }

        /// <inheritdoc />
        public bool AccessPermitted(string accessId)
        {
            if (accessId == null) throw new ArgumentNullException(nameof(accessId));

            // The reply is expected as [error code, access result]. The application name set by
            // Connect is sent as the first argument.
            var response = CommunicateWithSecurityServer(CommandID.AccessCheckByName, _applicationName, accessId);
            // The access ID is passed along so an AccessIDNotFound reply can name it in the
            // exception.
            TranslateResponse(response[0], accessId); // throws an exception if error code is related to invalid id
            // Enum.Parse accepts the numeric text, so "0" means permitted. Any other defined code,
            // such as "5", means denied, and an undefined name throws.
            return ((Response)Enum.Parse(typeof(Response), response[1])) == Response.Success;
        }

        /// <inheritdoc />
        public void AddToAuditLog(IAuditLogData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // Overwrites the caller's Application value, so every entry carries the connected
            // application name.
            data.Application = _applicationName;

            // The direct audit-log pipe is preferred. Without it, the security server relays the
            // entry to the audit-log service.
            if (IsAuditLogServiceUPipeAvailable)
            {
                // Send the AddAuditLogEntry to the AuditLog service 
                var response = CommunicateWithDatabaseServer(AuditLogServiceCommandID.AddLogEntryFromJSON, JsonConvert.SerializeObject(data));
                TranslateAuditLogServiceResponse(response);
            }
            else
            {
                // The relay reply is [error code, "True"/"False", error message]. The message is
                // read only when the second field is false.
                var response = CommunicateWithSecurityServer(CommandID.SendInfoUsingAuditLogService,
                    "AddLogEntryFromJSON", JsonConvert.SerializeObject( data));

                TranslateResponse(response[0]);
                if (!Boolean.Parse(response[1]))
                    throw new ApplicationException(response[2]);
            }
        }

        /// <summary>
        /// True if the BrimerelAuditLogService U pipe is running
        /// </summary>
        private bool IsAuditLogServiceUPipeAvailable { get; set; }

        /// <inheritdoc />
        public void Connect(string serverName, string applicationName)
        {
            _applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));

            // Uses the same lock as the send/receive helpers, so a reconnect cannot interleave
            // with a request on another thread. Monitor locks are reentrant, so the
            // CheckServiceStatus call below does not deadlock.
            lock (_clientStreamLock)
            {
                // Keep the existing connection if both pipes are connected, but only to an equivalent server
                if ((_clientSecurityStream != null) && _clientSecurityStream.IsConnected && (_clientDatabaseStream != null) && _clientDatabaseStream.IsConnected)
                {
                    // A live connection to a different server is an error rather than a silent
                    // reconnect. Local aliases such as "." and the machine name count as the same
                    // server.
                    if (!EquivalentServerName(serverName, _serverName))
                        throw new AlreadyConnectedToServerException(_serverName);
                    return;
                }

                // Cleared before reconnecting so calls go through the security server unless the
                // audit-log pipe connects again.
                IsAuditLogServiceUPipeAvailable = false;

                // Connect to the security server, throws an exception if the connect attempt fails
                try
                {
                    // Old streams are released before new ones are opened, which matters when only
                    // one pipe was still connected.
                    _clientDatabaseStream?.Dispose();
                    _clientSecurityStream?.Dispose();

                    // Impersonation lets the server act with the caller's identity when it
                    // evaluates access.
                    _clientSecurityStream = new NamedPipeClientStream(serverName, _securityPipeName, PipeDirection.InOut, PipeOptions.None, System.Security.Principal.TokenImpersonationLevel.Impersonation);
                    _clientSecurityStream.Connect(_timeout);
                    // Message mode is needed for IsMessageComplete in the read loops to mark the
                    // end of each reply.
                    _clientSecurityStream.ReadMode = PipeTransmissionMode.Message;
                    // The connection fails unless the audit-log service is installed, running and
                    // communicating. The server name is recorded only after this check passes.
                    CheckServiceStatus("BrimerelAuditLogService");
                    _serverName = serverName;
                }
                catch (Exception e)
                {
                    // Any failure, including a failed service check, is wrapped as an
                    // ApplicationException with the original exception as the inner exception.
                    _clientSecurityStream?.Dispose();
                    // throws exception if cannot connect
                    throw new ApplicationException(Resources.UnableToConnect, e);
                }

                // connect to the database server which is optional, it's okay if this throws an exception
                try
                {
                    // This pipe is optional. When it fails, audit calls are relayed through the
                    // security server instead.
                    _clientDatabaseStream = new NamedPipeClientStream(serverName, _databasePipeName, PipeDirection.InOut, PipeOptions.None, System.Security.Principal.TokenImpersonationLevel.Impersonation);
                    _clientDatabaseStream.Connect(_timeout);
                    _clientDatabaseStream.ReadMode = PipeTransmissionMode.Message;
                    IsAuditLogServiceUPipeAvailable = true;
                }
                catch (Exception)
                {
                    _clientDatabaseStream?.Dispose();
                    // it be okay if the _clientDatabaseStream is not usable, we we'll fall back on the old calls
                }
            }
        }

        /// <inheritdoc />
        public bool GetBooleanPolicyValue(string policyId)
        {
            if (policyId == null) throw new ArgumentNullException(nameof(policyId));

            var response = CommunicateWithSecurityServer(CommandID.GetPolicyByName, _applicationName, policyId);
            TranslateResponse(response[0], policyId);
            // The fourth field carries the policy type as a number, and a value of another type is
            // rejected.
            if (response[3] != ((int)ISecurityClient.PolicyType.Boolean).ToString())
                throw new ArgumentException();

            // Any nonzero value reads as true, e.g. "1" or "-1".
            return int.Parse(response[1]) != 0;
        }

        /// <inheritdoc />
        public int GetIntegerPolicyValue(string policyId)
        {
            if (policyId == null) throw new ArgumentNullException(nameof(policyId));

            var response = CommunicateWithSecurityServer(CommandID.GetPolicyByName, _applicationName, policyId);
            TranslateResponse(response[0], policyId);
            if (response[3] != ((int)ISecurityClient.PolicyType.Integer).ToString())
                throw new ArgumentException();

            return int.Parse(response[1]);
        }

        /// <inheritdoc />
        public string GetStringPolicyValue(string policyId)
        {
            if (policyId == null) throw new ArgumentNullException(nameof(policyId));

            var response = CommunicateWithSecurityServer(CommandID.GetPolicyByName, _applicationName, policyId);
            TranslateResponse(response[0], policyId);
            // String and Dataset policies are both returned as raw text.
            if (response[3] != ((int)ISecurityClient.PolicyType.String).ToString())
                if (response[3] != ((int)ISecurityClient.PolicyType.Dataset).ToString())
                    throw new ArgumentException();

            // For Dataset policies this is the server's text unchanged.
            return response[1];
        }

        /// <inheritdoc />
        public void VerifySecurityServerName(string serverName)
        {
            // Only proves that the pipe accepts a connection. A timeout or unreachable host comes
            // out as the exception thrown by Connect.
            using (var clientStream = new NamedPipeClientStream(serverName, SECURITY_PIPE_NAME, PipeDirection.InOut))
            {
                clientStream.Connect(DEFAULT_CONNECTION_TIMEOUT);
                clientStream.ReadMode = PipeTransmissionMode.Message;
            }
        }

        /// <inheritdoc />
        public bool EquivalentServerName(string serverName1, string serverName2)
        {
            // Two nulls are equal, and exactly one null is not.
            if (serverName1 == serverName2)
                return true;
            if (serverName1 == null || serverName2 == null)
                return false;
            if (serverName1.Equals(serverName2, StringComparison.CurrentCultureIgnoreCase))
                return true;

            // are they both local servers?
            if (!(serverName1 == "." || serverName1 == "localhost" || serverName1.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase)))
                return false;
            return serverName2 == "." || serverName2 == "localhost" || serverName2.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <inheritdoc />
        public string GetInfoFromAuditLogService(string command)
        {
            if (IsAuditLogServiceUPipeAvailable)
            {
                // Send the GetInfoFromAuditLogService to the AuditLog service 
                var response = CommunicateWithDatabaseServer(command);
                // The audit-log service reply is returned as is, including any status field. Only
                // the field split is undone.
                return String.Join(DELIMITER, response);
            }

            // Send the ReadFromAuditLogService to the BrimerelSecurityServer which in turn communicates with the AuditLog service 
            var response2 = CommunicateWithSecurityServer(CommandID.GetInfoFromAuditLogService, command);
            TranslateResponse(response2[0]);
            // The relayed reply drops its leading error code, so the two paths do not return the
            // same shape.
            return String.Join(DELIMITER, response2.Skip(1));
        }

        private void TranslateAuditLogServiceResponse(IReadOnlyList<string> response)
        {
            if (IsSuccessful(response))
                return;
            // A failed reply is expected as ["False", message]. A shorter reply gets a generic
            // message.
            throw new ApplicationException(((response != null) && response.Count >= 2)
                ? response[1]
                : "unknown exception");
        }

        private bool IsSuccessful(IReadOnlyList<string> response)
        {
            // A null reply, an empty reply or a first field that is not a boolean all count as
            // failure.
            return ((response != null) && response.Any()) &&
                   Boolean.TryParse(response[0], out var success) &&
                   success;
        }

        /// <inheritdoc />
        public void SendInfoToAuditLogService(string command, string info)
        {
            if (IsAuditLogServiceUPipeAvailable)
            {
                // Send the SendInfoToAuditLogService to the AuditLog service 
                var response = CommunicateWithDatabaseServer(command, info);
                TranslateAuditLogServiceResponse(response);
            }
            else
            {
                // Send the ReadFromAuditLogService to the BrimerelSecurityServer which in turn communicates with the AuditLog service 
                var response = CommunicateWithSecurityServer(CommandID.SendInfoUsingAuditLogService, command, info);
                TranslateResponse(response[0]);
                if (!Boolean.Parse(response[1]))
                    throw new ApplicationException(response[2]);
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<string> SignatureReasons
        {
            get
            {
                var response = CommunicateWithSecurityServer(CommandID.GetSigMeaningCount, _applicationName);
                TranslateResponse(response[0]);
                // Each reason costs one more round trip, indexed from 0 to count - 1. A count of 0
                // yields an empty list.
                var count = int.Parse(response[1]);
                var reasons = new List<string>();
                for (var i = 0; i < count; i++)
                {
                    response = CommunicateWithSecurityServer(CommandID.GetSigMeaning, _applicationName, i);
                    TranslateResponse(response[0]);
                    reasons.Add(response[1]);
                }
                return reasons;
            }
        }

        /// <inheritdoc />
        public void CheckServiceStatus(string serviceName)
        {
            if (serviceName == null) throw new ArgumentNullException(nameof(serviceName));
            var response = CommunicateWithSecurityServer(CommandID.CheckServiceStatus, serviceName);
            // The first field is the numeric state, e.g. "-3" for NotRunning. Enum.Parse also
            // accepts numbers that are not defined, which end in the default branch.
            switch ((ServiceState)Enum.Parse(typeof(ServiceState), response[0]))
            {
                case ServiceState.CannotQuery:
                    throw new UnableToQueryServiceException(serviceName, uint.Parse(response[2]));
                case ServiceState.NotInstalled:
                    throw new ServiceNotInstalledException(serviceName, uint.Parse(response[2]));
                case ServiceState.NotRunning:
                    // The service name reported by the server is used here, not the one that was
                    // asked about.
                    throw new RequiredServiceNotRunningException(response[1]);
                case ServiceState.NotCommunicating:
                    throw new ServiceNotCommunicatingException(response[1], uint.Parse(response[2]));
                case ServiceState.Running:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <inheritdoc />
        public string GetStaticPolicySettingString(string PolicyName)
        {
            if (PolicyName == null) throw new ArgumentNullException(nameof(PolicyName));

            var response = CommunicateWithSecurityServer(CommandID.GetAppStaticPolicy, _applicationName, PolicyName);
            TranslateResponse(response[0], PolicyName);
            if (response[3] != ((int)ISecurityClient.PolicyType.String).ToString()) throw new ArgumentException();
            return response[1];
        }

        /// <inheritdoc />
        public string ApplicationName
        {
            get => _applicationName;
            set => _applicationName = value;
        }

        /// <summary>
        /// Translates the given error code into an appropriate exception to be thrown.
        /// </summary>
        /// <param name="errorCode">The error code as returned from the server.</param>
        /// <param name="args">Any optional arguments that may be needed for some exceptions.</param>
        /// <exception cref="UnauthorizedAccessException">Thrown if <paramref name="errorCode"/> is <see cref="Response.AccessDenied"/>.</exception>
        /// <exception cref="NotImplementedException">Thrown if <paramref name="errorCode"/> is <see cref="Response.NotSupported"/>.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="errorCode"/> is <see cref="Response.InvalidParameter"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="errorCode"/> is <see cref="Response.BadArguments"/>.</exception>
        /// <exception cref="ServerNotInitializedException">Thrown if <paramref name="errorCode"/> is <see cref="Response.DatabaseNotInitialized"/>.</exception>
        /// <exception cref="RequestedIdNotFoundException">Thrown if <paramref name="errorCode"/> is <see cref="Response.AccessIDNotFound"/>.</exception>
        /// <exception cref="UnknownApplicationException">Thrown if <paramref name="errorCode"/> is <see cref="Response.AppNotDefined"/>.</exception>
        /// <exception cref="Win32Exception">Thrown if <paramref name="errorCode"/> is not one of the recognized errors.</exception>
        private static void TranslateResponse(string errorCode, params string[] args)
        {
            // A numeric code such as "5" maps to AccessDenied. Matching is case-insensitive for
            // names.
            switch ((Response)Enum.Parse(typeof(Response), errorCode, true))
            {
                case Response.Success:
                    // Nothing to do here because there is no error.
                    break;
                case Response.AccessDenied:
                    throw new UnauthorizedAccessException();
                case Response.NotSupported:
                    throw new NotImplementedException();
                case Response.InvalidParameter:
                    throw new ArgumentException();
                case Response.BadArguments:
                    throw new ArgumentOutOfRangeException();
                case Response.DatabaseNotInitialized:
                    throw new ServerNotInitializedException();
                case Response.AccessIDNotFound:
                    // Callers that can receive this code pass the requested ID as the first
                    // argument.
                    throw new RequestedIdNotFoundException(args[0]);
                case Response.AppNotDefined:
                    throw new UnknownApplicationException();
                default:
                    // Defined codes reach the default branch only if the code is not one of those
                    // above. Codes that are not defined are reported as Windows error codes.
                    throw new Win32Exception(int.Parse(errorCode));
            }
        }

        /// <summary>
        /// A single lock serialises both pipes and Connect, so each request is paired with its own
        /// reply.
        /// </summary>
        private readonly object _clientStreamLock = new object();

        /// <summary>
        /// Helper function to communicate with the server and convert the ASCII hex bytes into
        /// CommandID's and strings.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="args">The arguments to execute the command with.  Must all be strings or have a reasonable string conversion.</param>
        /// <returns>the decoded response returned from the service as an array of strings.</returns>
        /// <exception cref="NotConnectedException">Thrown when the connection socket is closed unexpectedly.</exception>
        private IReadOnlyList<string> CommunicateWithSecurityServer(CommandID command, params object[] args)
        {
            var results = new List<string>();
            lock (_clientStreamLock)
            {
                if (_clientSecurityStream == null || !_clientSecurityStream.IsConnected) throw new NotConnectedException();

                // send the data to the server
                var buffer = new List<object> {command.ToString("D")};
                buffer.AddRange(args);
                var ascii = Encoding.GetBytes(string.Join(DELIMITER, buffer) + "\0");
                _clientSecurityStream.Write(ascii, 0, ascii.Length);

                // read the result from the server
                using (var messageBuffer = new MessageBuffer(Encoding))
                {
                    // Replies longer than the 1024-byte buffer arrive in several reads and are
                    // gathered until the message ends.
                    do
                        messageBuffer.AddToStream(_clientSecurityStream.Read(messageBuffer.Buffer, 0, messageBuffer.Buffer.Length));
                    while (!_clientSecurityStream.IsMessageComplete);
                    // An empty reply still yields one empty field.
                    results.AddRange(messageBuffer.Message.Split(DELIMITER.ToCharArray()));
                }
            }
            return results;
        }

        /// <summary>
        /// Helper function to communicate with the AuditLog service and convert the Unicode characters into
        /// CommandID's and strings.
        /// </summary>
        /// <param name="args">The arguments to execute the command with.  Must all be strings or have a reasonable string conversion.</param>
        /// <returns>the decoded response returned from the service as an array of strings.</returns>
        /// <exception cref="NotConnectedException">Thrown when the connection socket is closed unexpectedly.</exception>
        private IReadOnlyList<string> CommunicateWithDatabaseServer(params object[] args)
        {
            var results = new List<string>();
            lock (_clientStreamLock)
            {
                if (_clientDatabaseStream == null || !_clientDatabaseStream.IsConnected) throw new NotConnectedException();

                // send the data to the server
                var buffer = string.Join(DELIMITER, args);
                // A UTF-16 terminator, two zero bytes, ends each request.
                var ascii = Encoding.Unicode.GetBytes(buffer + "\0");
                _clientDatabaseStream.Write(ascii, 0, ascii.Length);

                // read the result from the server
                using (var messageBuffer = new MessageBuffer(Encoding.Unicode))
                {
                    do
                        messageBuffer.AddToStream(_clientDatabaseStream.Read(messageBuffer.Buffer, 0, messageBuffer.Buffer.Length));
                    while (!_clientDatabaseStream.IsMessageComplete);
                    results.AddRange(messageBuffer.Message.Split(DELIMITER.ToCharArray()));
                }
            }
            return results;
        }

        private class MessageBuffer : IDisposable
        {
            /// <summary>
            /// Chunk size for a single read. Whole messages are gathered in the memory stream.
            /// </summary>
            public byte[] Buffer
            {
                get;
            } = new byte[1024];

            private readonly Encoding _pipeEncoding;
            private readonly MemoryStream _memoryStream = new MemoryStream();

            public MessageBuffer(Encoding pipeEncoding)
            {
                _pipeEncoding = pipeEncoding;
            }

            /// <summary>
            /// Strips the terminator and any padding nulls before the fields are split.
            /// </summary>
            public string Message => _pipeEncoding.GetString(_memoryStream.ToArray()).TrimEnd('\0');

            public void Dispose()
            {
                _memoryStream?.Dispose();
            }

            public void AddToStream(int numBytes)
            {
                _memoryStream.Write(Buffer, 0, numBytes);
            }
        }
    }
}
