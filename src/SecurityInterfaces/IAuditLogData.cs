using System;
using System.Collections.Generic;

namespace SecurityInterfaces
{
    /// <summary>
    /// An entry of the audit log.
    /// </summary>
    public interface IAuditLogData
    {
        /// <summary>
        /// When the event happened.
        /// </summary>
        DateTimeOffset TimeStamp { get; }

        /// <summary>
        /// The application that logs the event.
        /// </summary>
        string Application { get; set; }

        /// <summary>
        /// The user name of the user who caused the event.
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// The full name of that user.
        /// </summary>
        string UserFullName { get; set; }

        /// <summary>
        /// The computer on which the event happened.
        /// </summary>
        string ComputerName { get; set; }

        /// <summary>
        /// How severe the event is.
        /// </summary>
        AuditEventSeverity Severity { get; set; }

        /// <summary>
        /// The kind of the event.
        /// </summary>
        AuditEventCategory Category { get; set; }

        /// <summary>
        /// The event.
        /// </summary>
        AuditEventId EventId { get; set; }

        /// <summary>
        /// The ID of the object the event concerns.
        /// </summary>
        Guid ObjectID { get; set; }

        /// <summary>
        /// The name of the object the event concerns.
        /// </summary>
        string ObjectName { get; set; }

        /// <summary>
        /// A description of the event.
        /// </summary>
        string Details { get; set; }

        /// <summary>
        /// Further values of the event.
        /// </summary>
        IEnumerable<string> Arguments { get; set; }
    }
}
