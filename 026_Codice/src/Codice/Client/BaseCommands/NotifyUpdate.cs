/*
 * Formats every message of an update result as a localized report line and hands each one to the
 * notifier, most severe first.
 */
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;

namespace Codice.Client.BaseCommands
{
    internal static class NotifyUpdate
    {
        internal static void Result(ICmdNotifier notifier, IUpdateResult result)
        {
            // A stable sort, so messages of equal severity keep the order GetMessages gave them.
            var reportLines = result.GetMessages()
                .OrderByDescending(line => line.Severity);

            foreach (ReportLine reportLine in reportLines)
            {
                string severity = BaseCommandsLocalization.GetString(
                    GetSeverityLocalizationName(reportLine.Severity));

                string report = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdUpdateReportItemMessage,
                    severity,
                    reportLine.ItemPath,
                    reportLine.Message);

                // Every line goes out as an error, warnings included; only the severity label
                // inside the text tells them apart.
                notifier.NotifyError(report);
            }
        }

        static BaseCommandsLocalization.Name GetSeverityLocalizationName(
            ReportSeverity severity)
        {
            // Any severity up to and including Warning gets the short warning label; anything
            // ranked above it gets the error label.
            return severity <= ReportSeverity.Warning ?
                BaseCommandsLocalization.Name.CmdUpdateReportItemSeverityShortWarning :
                BaseCommandsLocalization.Name.CmdUpdateReportItemSeverityShortError;
        }
    }
}
