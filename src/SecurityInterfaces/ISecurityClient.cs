using System.Collections.Generic;

namespace SecurityInterfaces
{
    /// <summary>
    /// A client through which an application talks to the security server and the audit-log service.
    /// </summary>
    public interface ISecurityClient
    {
        /// <summary>
        /// The type of value that a policy setting holds.
        /// </summary>
        enum PolicyType
        {
            /// <summary>
            /// A value that is either set or not
            /// </summary>
            Boolean,
            /// <summary>
            /// A whole number
            /// </summary>
            Integer,
            /// <summary>
            /// A text value
            /// </summary>
            String,
            /// <summary>
            /// A data set, returned as the server's text
            /// </summary>
            Dataset
        }

        /// <summary>
        /// Connects to the security server on the given server as the given application.
        /// </summary>
        /// <param name="serverName">The name of the server, "." for this computer.</param>
        /// <param name="applicationName">The name under which the application is known to the server.</param>
        void Connect(string serverName, string applicationName);

        /// <summary>
        /// Checks that a security server listens on the given server; throws if it does not.
        /// </summary>
        /// <param name="serverName">The name of the server to check.</param>
        void VerifySecurityServerName(string serverName);

        /// <summary>
        /// Tells whether two server names name the same server.
        /// </summary>
        bool EquivalentServerName(string serverName1, string serverName2);

        /// <summary>
        /// Checks that a required service is installed, running and communicating; throws if it is not.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        void CheckServiceStatus(string serviceName);

        /// <summary>
        /// Tells whether the current user is permitted the given access.
        /// </summary>
        /// <param name="accessId">The ID of the access.</param>
        bool AccessPermitted(string accessId);

        /// <summary>
        /// Reads a Boolean policy setting.
        /// </summary>
        bool GetBooleanPolicyValue(string policyId);

        /// <summary>
        /// Reads an Integer policy setting.
        /// </summary>
        int GetIntegerPolicyValue(string policyId);

        /// <summary>
        /// Reads a String or Dataset policy setting.
        /// </summary>
        string GetStringPolicyValue(string policyId);

        /// <summary>
        /// Reads a static String policy setting of the application.
        /// </summary>
        string GetStaticPolicySettingString(string PolicyName);

        /// <summary>
        /// The signature reasons defined for the application, in order.
        /// </summary>
        IReadOnlyList<string> SignatureReasons { get; }

        /// <summary>
        /// Adds an entry to the audit log under the connected application's name.
        /// </summary>
        void AddToAuditLog(IAuditLogData data);

        /// <summary>
        /// Sends a command to the audit-log service and returns its reply.
        /// </summary>
        string GetInfoFromAuditLogService(string command);

        /// <summary>
        /// Sends a command and its information to the audit-log service; throws if the service refuses it.
        /// </summary>
        void SendInfoToAuditLogService(string command, string info);

        /// <summary>
        /// The name under which the application is known to the server.
        /// </summary>
        string ApplicationName { get; set; }
    }
}
