/*
 * Builds ReportLine entries for problems found during an update and wraps a list of them as an
 * IUpdateResult. Each BuildUpdateReport factory fixes the severity and the last two boolean
 * arguments of ReportLine, and the exception variants first pass exception.Message through
 * Localization.GetCorrectExceptionMessage. StandardUpdateResult stores the list reference it
 * receives and answers error queries over it.
 */
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class BuildUpdateReport
    {
        public static ReportLine Warning(
            string message, string itemPath, bool isFile)
        {
            return new ReportLine(
                ReportSeverity.Warning, message, itemPath, isFile, false, false);
        }

        public static ReportLine Error(
            string errorMessage, string itemPath, bool isFile)
        {
            return new ReportLine(
                ReportSeverity.Error, errorMessage, itemPath, isFile, false, false);
        }

        /// <summary>
        /// Reads exception.Message directly, so a null exception throws NullReferenceException
        /// before any ReportLine is built.
        /// </summary>
        public static ReportLine ExceptionError(
            System.Exception exception, string itemPath, bool isFile)
        {
            return new ReportLine(
                ReportSeverity.Error,
                Localization.GetCorrectExceptionMessage(exception.Message),
                itemPath, isFile, false, false);
        }

        /// <summary>
        /// Unlike the other factories, the file flag is always false, and the fifth argument is
        /// true while the sixth is false.
        /// </summary>
        public static ReportLine UnresolvedXlinkError(
            System.Exception exception, string itemPath)
        {
            return new ReportLine(
                ReportSeverity.Error,
                Localization.GetCorrectExceptionMessage(exception.Message),
                itemPath, false, true, false);
        }

        /// <summary>
        /// Sets only the sixth argument to true, which tells these lines apart from
        /// unresolved-xlink errors.
        /// </summary>
        public static ReportLine BadPathError(
            System.Exception exception, string itemPath, bool isFile)
        {
            return new ReportLine(
                ReportSeverity.Error,
                Localization.GetCorrectExceptionMessage(exception.Message),
                itemPath, isFile, false, true);
        }
    }

    internal class StandardUpdateResult : IUpdateResult
    {
        internal StandardUpdateResult(System.Collections.Generic.List<ReportLine> reportLines)
        {
            mReportLines = reportLines;
        }

        /// <summary>
        /// Null and empty lists give false. Otherwise it returns true at the first line whose
        /// severity is Error or ranks above it.
        /// </summary>
        public bool HasErrors()
        {
            if (mReportLines == null ||
                mReportLines.Count == 0)
                return false;

            foreach (ReportLine line in mReportLines)
            {
                // Relies on the ordering of ReportSeverity values: anything ranking below Error,
                // such as a warning line, is skipped.
                if (line.Severity < ReportSeverity.Error)
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the stored list itself, so changes the caller makes show up in this result. A
        /// null list gives a new empty list on each call.
        /// </summary>
        public System.Collections.Generic.List<ReportLine> GetMessages()
        {
            if (mReportLines == null)
                return new System.Collections.Generic.List<ReportLine>();

            return mReportLines;
        }

        System.Collections.Generic.List<ReportLine> mReportLines;
    }
}
