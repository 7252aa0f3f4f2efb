using System;
using SecurityClient.Properties;

namespace SecurityClient
{
    /// <summary>
    /// An exception that is thrown when an attempt is made to connect to a server when already connected to a server
    /// </summary>
    public class AlreadyConnectedToServerException : ApplicationException
    {
        /// <inheritdoc />
        public AlreadyConnectedToServerException(string serverName)
            : base(string.Format(Resources.AlreadyConnectedToServer, serverName))
        {
            // Kept so callers can report which server the client is still connected to without
            // parsing the message text.
            ServerName = serverName;
        }

        /// <summary>
        /// The name of the previous server to which a connection was made.
        /// </summary>
        public string ServerName { get; }
    }

    /// <summary>
    /// An exception that is thrown when an attempt is made to interact with a server but there is no valid connection.
    /// </summary>
    public class NotConnectedException : ApplicationException
    {
        /// <inheritdoc />
        public NotConnectedException()
            : base(Resources.NotConnected)
        {
        }
    }

    /// <summary>
    /// An exception that is thrown when an attempt is made to read a policy setting that does not exist on the server
    /// </summary>
    public class RequestedIdNotFoundException : ApplicationException
    {
        /// <inheritdoc />
        public RequestedIdNotFoundException(string accessId) : base(string.Format(Resources.RequestedIdNotFound, accessId))
        {
            // Holds the policy or access name the caller asked for, as passed into the response
            // translation by the client.
            AccessId = accessId;
        }

        /// <summary>
        /// The ID of the access or policy key.
        /// </summary>
        public string AccessId { get; }
    }

    /// <summary>
    /// An exception that is thrown when an attempt is made to communicate with the BrimerelSecurityServer service when
    /// the BrimerelAuditLogService service is not running.
    /// </summary>
    public class RequiredServiceNotRunningException : ApplicationException
    {
        /// <inheritdoc />
        public RequiredServiceNotRunningException(string serviceName)
            : base(string.Format(Resources.ServiceNotRunning, serviceName))
        {
            // This is the name the server reported back, which is not necessarily the name the
            // client asked about.
            ServiceName = serviceName;
        }

        /// <summary>
        /// The name of the service which is not running.
        /// </summary>
        public string ServiceName { get; }
    }

    /// <summary>
    /// An exception that is thrown when an attempt is made to communicate with the BrimerelSecurityServer service and the audit log
    /// service is not running for some reason.
    /// </summary>
    public class ServiceNotCommunicatingException : ApplicationException
    {
        /// <inheritdoc />
        public ServiceNotCommunicatingException(string serviceName, uint errorCode) : 
            base(String.Format(Resources.ServiceNotCommunicating, serviceName, errorCode))
        {
            // This name comes from the server's status reply, like the error code below.
            ServiceName = serviceName;
            // Error code as sent by the server. It is parsed as unsigned, so a negative value in
            // the reply fails before this exception is built.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The name of the service that failed to communicate.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// The error code that was returned when attempting to communicate with the service.
        /// </summary>
        public uint ErrorCode { get; }
    }

    /// <summary>
    /// An exception thrown when a service required for communicating with BrimerelSecurityServer is not installed.
    /// </summary>
    public class ServiceNotInstalledException : ApplicationException
    {
        /// <inheritdoc />
        public ServiceNotInstalledException(string serviceName, uint errorCode) :
            base(String.Format(Resources.ServiceNotInstalled, serviceName, errorCode))
        {
            // The name the client passed to the status check, not one echoed back by the server.
            ServiceName = serviceName;
            // Error code parsed from the third field of the server's status reply.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The name of the service that is not installed.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// The error code that was returned when the service status request failed.
        /// </summary>
        public uint ErrorCode { get; }
    }

    /// <summary>
    /// An exception thrown when the BrimerelSecurityServer fails to query the status of a required service.
    /// </summary>
    public class UnableToQueryServiceException : ApplicationException
    {
        /// <inheritdoc />
        public UnableToQueryServiceException(string serviceName, uint errorCode) : base(
            String.Format(Resources.UnableToQueryService, serviceName, errorCode))
        {
            // The name the client passed to the status check.
            ServiceName = serviceName;
            // Error code parsed from the third field of the server's status reply, parsed as
            // unsigned.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The name of the service that cannot be queried.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// The error code returned when the status query failed.
        /// </summary>
        public uint ErrorCode { get; }
    }

    /// <summary>
    /// An exception that is thrown when an attempt is made to interact with the BrimerelSecurityServer before it acknowledges
    /// that it is initialized.
    /// </summary>
    public class ServerNotInitializedException : ApplicationException
    {
        /// <inheritdoc />
        public ServerNotInitializedException()
            : base(Resources.ServerNotInitialized)
        {
        }
    }

    /// <summary>
    /// An exception that is thrown when the client walks in and says "Howdy!" but BrimerelSecurityServer doesn't know it.
    /// </summary>
    public class UnknownApplicationException : ApplicationException
    {
        /// <inheritdoc />
        public UnknownApplicationException()
            : base(Resources.UnknownApplication)
        {
        }
    }
}
