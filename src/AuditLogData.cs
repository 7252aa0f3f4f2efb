/*
 * Holds one audit log record: the constructor fills in the creation time and the local user and
 * machine identity, and callers set the event fields before passing the object on.
 */
using System;
using System.Collections.Generic;
using Client.Utilities;
using SecurityInterfaces;

namespace SecurityClient
{
    /// <inheritdoc />
    public class AuditLogData : IAuditLogData
    {
        /// <inheritdoc />
        public AuditLogData()
        {
            // TimeStamp has no setter, so the local time with its offset, taken at construction,
            // is the only value the record can carry.
            TimeStamp = DateTimeOffset.Now;
            // These identity defaults can be overwritten later because their properties have
            // public setters.
            UserName = Environment.UserName;
            UserFullName = NetworkUtilities.CurrentUserFullName;
            ComputerName = NetworkUtilities.ComputerName;
        }

        /// <inheritdoc />
        public DateTimeOffset TimeStamp { get; }

        /// <inheritdoc />
        public string Application { get; set; }

        /// <inheritdoc />
        public string UserName { get; set; }

        /// <inheritdoc />
        public string UserFullName { get; set; }

        /// <inheritdoc />
        public string ComputerName { get; set; }

        /// <inheritdoc />
        public AuditEventSeverity Severity { get; set; }

        /// <inheritdoc />
        public AuditEventCategory Category { get; set; }

        /// <inheritdoc />
        public AuditEventId EventId { get; set; }

        /// <inheritdoc />
        public Guid ObjectID { get; set; }

        /// <inheritdoc />
        public string ObjectName { get; set; }

        /// <inheritdoc />
        public string Details { get; set; }

        /// <inheritdoc />
        public IEnumerable<string> Arguments { get; set; }
    }
}
