// Stand-in for NetworkUtilities of the maker's separate utility library, which can't be had here:
// only the two members that AuditLogData reads.
using System;
using System.IO;
using System.Linq;

namespace Client.Utilities
{
    /// <summary>
    /// Facts about this computer and its current user.
    /// </summary>
    public static class NetworkUtilities
    {
        /// <summary>
        /// The name of this computer.
        /// </summary>
        public static string ComputerName => Environment.MachineName;

        /// <summary>
        /// The full name on the current user's account (the first part of its comment field in /etc/passwd),
        /// else the user name.
        /// </summary>
        public static string CurrentUserFullName
        {
            get
            {
                var fields = File.Exists("/etc/passwd")
                    ? File.ReadLines("/etc/passwd").Select(line => line.Split(':')).FirstOrDefault(f => f.Length > 4 && f[0] == Environment.UserName)
                    : null;
                var fullName = fields?[4].Split(',')[0];
                return string.IsNullOrEmpty(fullName) ? Environment.UserName : fullName;
            }
        }
    }
}
