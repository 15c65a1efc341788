namespace Codice.Client.Commands
{
    /// <summary>
    /// Enumeration with possible values for the severity of
    /// a <see cref="ReportLine"/>
    /// </summary>
    public enum ReportSeverity
    {
        /// <summary>
        /// The values rise with severity, so severities can be compared by value.
        /// </summary>
        Info = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3
    }
}
