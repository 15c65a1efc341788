/*
 * Holds one entry of a command report: severity, message and item path with flags describing the
 * item. The fields are readonly and set once in the constructor, and the local creation time is
 * captured automatically.
 */
using System;

namespace Codice.Client.Commands
{
    public class ReportLine
    {
        public readonly ReportSeverity Severity;
        public readonly string Message;
        public readonly string ItemPath;
        public readonly bool IsFile;
        public readonly bool IsUnresolvedXlink;
        public readonly bool IsBadPath;
        /// <summary>
        /// Set from local time by the field initializer when the object is created. Callers cannot
        /// supply it.
        /// </summary>
        public readonly DateTime TimeStamp = DateTime.Now;

        public ReportLine(
            ReportSeverity severity,
            string message,
            string itemPath,
            bool isFile,
            bool isUnresolvedXlink,
            bool isBadPath)
        {
            Severity = severity;
            Message = message;
            ItemPath = itemPath;
            IsFile = isFile;
            IsUnresolvedXlink = isUnresolvedXlink;
            IsBadPath = isBadPath;
        }
    }
}
