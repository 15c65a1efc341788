/*
 * Turns a status performance threshold into one localized warning that embeds the advice link for
 * that threshold, and sends it as a raw message through the notifier.
 */
namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class PrintPerformanceThresholdInformation
    {
        internal static void Print(PerformanceThreshold.StatusThreshold perfThreshold, WorkspaceStatusResult statusResult, Commands.ICmdNotifier notifier)
        {
            // Each matched case returns right after notifying, so a call sends exactly one
            // warning.
            if (perfThreshold == PerformanceThreshold.StatusThreshold.TooManyPrivateFiles)
            {
                notifier.NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.StatusPerfWarningPrivates),
                        Common.PerformanceAdviceLinks.GetLinkForStatusThreshold(
                            "TooManyPrivates")));
                return;
            }

            if (perfThreshold == PerformanceThreshold.StatusThreshold.TooMuchTimeFindingMoved)
            {
                notifier.NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.StatusPerfWarningMoved),
                        Common.PerformanceAdviceLinks.GetLinkForStatusThreshold(
                            "TooMuchTimeFindingMoved")));
                return;
            }

            // Any threshold other than the two checked above gets the changed-files warning; the
            // status result argument plays no part in choosing it.
            notifier.NotifyRawMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.StatusPerfWarningChanged),
                    Common.PerformanceAdviceLinks.GetLinkForStatusThreshold(
                        "TooMuchTimeFindingChanged")));
        }
    }
}
