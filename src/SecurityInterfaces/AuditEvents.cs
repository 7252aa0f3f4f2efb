namespace SecurityInterfaces
{
    /// <summary>
    /// How severe an audited event is.
    /// </summary>
    public enum AuditEventSeverity
    {
        /// <summary>
        /// An event of note
        /// </summary>
        Information,
        /// <summary>
        /// An event that may need attention
        /// </summary>
        Warning,
        /// <summary>
        /// A failure
        /// </summary>
        Error
    }

    /// <summary>
    /// The kind of an audited event.
    /// </summary>
    public enum AuditEventCategory
    {
        /// <summary>
        /// Signing in and out, access checks
        /// </summary>
        Security,
        /// <summary>
        /// Changes to data
        /// </summary>
        Data,
        /// <summary>
        /// Changes to settings
        /// </summary>
        Configuration
    }

    /// <summary>
    /// An audited event.
    /// </summary>
    public enum AuditEventId
    {
        /// <summary>
        /// An access was permitted
        /// </summary>
        AccessGranted,
        /// <summary>
        /// An access was denied
        /// </summary>
        AccessDenied,
        /// <summary>
        /// An object was changed
        /// </summary>
        ObjectChanged,
        /// <summary>
        /// An object was signed
        /// </summary>
        ObjectSigned
    }
}
