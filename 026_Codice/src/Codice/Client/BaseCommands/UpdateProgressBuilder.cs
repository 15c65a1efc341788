/*
 * Builds one console line showing update progress: a spinner, a status word, a 20-cell bar, a
 * percentage, sizes and file counts, and the notifier's latest message with the workspace path cut
 * out. Static fields carry state from one call to the next: the spinner position, the bar builder
 * and the length of the last line, which is used to blank out the rest of a longer earlier line.
 * When the total size is still zero, the pending notification is returned instead and then
 * cleared.
 */
using System;
using System.Text;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Utils;
using Codice.Client.Common;


namespace Codice.Client.BaseCommands
{
    internal static class UpdateProgressBuilder
    {
        /// <summary>
        /// The line is padded and then cut so that it fits the width
        /// ConsoleUtils.GetMaxConsoleWidth(2) reports.
        /// </summary>
        internal static string GetProgress(string wkPath, UpdateNotifier updateNotifier)
        {
            UpdateOperationStatus status = updateNotifier.GetUpdateStatus();

            // With no size to measure yet, the call returns only the pending message, followed by
            // a newline.
            if (status.TotalSize == 0)
                return GetNonProgressMessage(updateNotifier);

            string notificationMessage =
                RemoveWkPathFromMessage(wkPath, updateNotifier.GetNotificationMessage());

            string totals = GetTotalProgresMessage(status);

            double totalProgress = CalculateTotalProgressRatio(
                status.UpdatedSize, status.TotalSize);

            char progressChar = GetSpinner();

            int consoleWidth = ConsoleUtils.GetMaxConsoleWidth(2);

            string nextLine = string.Format(
                "{0} {1} {2} {3}  {4} - {5}",
                progressChar,
                GetFormattedStatusString(status),
                BuildProgressBar(totalProgress),
                GetPercentageString(totalProgress),
                totals,
                notificationMessage);

            // The notification is dropped when the full line would be too wide or the update is
            // finished, so the counters stay visible.
            if (nextLine.Length > consoleWidth || IsFinished(status))
            {
                nextLine = string.Format(
                    "{0} {1} {2} {3}  {4}",
                    progressChar,
                    GetFormattedStatusString(status),
                    BuildProgressBar(totalProgress),
                    GetPercentageString(totalProgress),
                    totals);
            }

            // Example: with a width of 80, a 60-character previous line and a 40-character new
            // line, the new line is padded to 60.
            nextLine = AddPaddingToCoverPreviousLine(consoleWidth, nextLine);

            if (nextLine.Length > consoleWidth)
                nextLine = nextLine.Substring(0, consoleWidth);

            // Recorded so the next call knows how much of this line it has to cover.
            mLastLineLength = nextLine.Length;

            return nextLine;
        }

        static string GetNonProgressMessage(
            UpdateNotifier updateNotifier)
        {
            string notificationMessage = updateNotifier.GetNotificationMessage();

            if (!string.IsNullOrEmpty(notificationMessage))
                notificationMessage += Environment.NewLine;

            // Clearing the message here means each message is returned only once by this branch.
            updateNotifier.NotifyMessage(string.Empty);

            return notificationMessage;
        }

        static bool IsFinished(UpdateOperationStatus status)
        {
            // Using >= means an updated size past the total also counts as finished.
            return status.UpdatedSize >= status.TotalSize;
        }

        static string GetFormattedStatusString(UpdateOperationStatus status)
        {
            string statusString = GetStatusString(status);
            // Padding the status to 14 characters keeps the bar in the same column for status
            // words up to that length.
            return string.Format("{0,-14}", statusString);
        }

        static string GetStatusString(UpdateOperationStatus status)
        {
            if (status.IsCalculating)
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateStatusCalculating);
            if (IsFinished(status))
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateStatusFinished);

            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateStatusUpdating);
        }

        static string GetPercentageString(double progress)
        {
            // The cast truncates: 0.999 gives " 99%", and the 0.01 lower clamp gives "  1%".
            return string.Format("{0,3}%", (int)(progress * 100));
        }

        static string RemoveWkPathFromMessage(string wkPath, string notification)
        {
            if (notification == null)
                return string.Empty;

            // Only the first match is removed, compared with the platform's path comparison.
            int index = notification.IndexOf(wkPath, PathHelper.GetPathComparison());

            if (index < 0) return notification;

            return notification.Substring(0, index) + notification.Substring(index + wkPath.Length);
        }

        static string GetTotalProgresMessage(UpdateOperationStatus status)
        {
            if (status.IsCalculating)
                return string.Empty;

            // The unit is picked from the total, so both sizes are shown in the same unit.
            SizeConverter.EnumUnitSize unit = SizeConverter.GetSuitableUnit(status.TotalSize);

            string updatedSize =
                SizeConverter.ConvertToSizeString_NoUnit(status.UpdatedSize, unit);
            string totalSize =
                SizeConverter.ConvertToSizeString_NoUnit(status.TotalSize, unit);
            string totalUnit =
                SizeConverter.GetUnitString(unit);

            int numberOfUpdatedFilesLength = status.UpdatedFiles.ToString().Length;
            int numberOfTotalFilesLength = status.TotalFiles.ToString().Length;
            // Any count other than greater than one, zero included, takes the singular word.
            BaseCommandsLocalization.Name fileOrFiles = status.TotalFiles > 1 ?
                BaseCommandsLocalization.Name.UpdateStatusFiles :
                BaseCommandsLocalization.Name.UpdateStatusFile;
            string fileOrFilesString = BaseCommandsLocalization.GetString(fileOrFiles);

            // The format string is built at run time so each updated value is padded to the width
            // of its total; with a total size of "120" and 7 total files it becomes "{0,3}/{1} {2}
            // - {3,1}/{4} {5}", so 5 shows as "  5/120".
            StringBuilder sb = new StringBuilder();
            sb.Append("{0,");
            sb.Append(totalSize.Length);
            sb.Append("}/{1} {2} - {3,");
            sb.Append(numberOfTotalFilesLength);
            sb.Append("}/{4} {5}");

            return string.Format(
                sb.ToString(),
                updatedSize,
                totalSize,
                totalUnit,
                status.UpdatedFiles,
                status.TotalFiles,
                fileOrFilesString);
        }

        /// <summary>
        /// The ratio is clamped up to 0.01, so the bar and percentage never show zero. It is also
        /// clamped down to 1, and BuildProgressBar asserts the ratio is at most 1.
        /// </summary>
        static double CalculateTotalProgressRatio(long upload, long totalSize)
        {
            if (totalSize == 0)
                return 0.01;

            // Example: 250 of 1000 gives 0.25.
            double totalProgress = (double)upload / (double)totalSize;

            if (totalProgress < 0.01)
                totalProgress = 0.01;

            if (totalProgress > 1)
                totalProgress = 1;

            return totalProgress;
        }

        static string BuildProgressBar(double progress)
        {
            CmAssert.AssertTrue(0 <= progress && progress <= 1);

            // The builder has 22 characters, of which 20 are cells inside the brackets; a ratio of
            // 0.25 gives floor(5.0) = 5 cells.
            int barCharacterWidth = mProgressBar.Length - 2;
            int barCharacters = (int)Math.Floor(barCharacterWidth * progress);
            // Replace only turns '.' into '#' and the builder is shared across calls, so cells
            // filled on one call stay filled on later calls.
            mProgressBar.Replace('.', '#', 1, barCharacters);
            return mProgressBar.ToString();
        }

        static char GetSpinner()
        {
            // Each call moves the counter one step, which cycles through the four characters.
            return mProgressChars[mProgressRule++ % mProgressChars.Length];
        }

        static string AddPaddingToCoverPreviousLine(int consoleWidth, string message)
        {
            // A line at least as long as the previous one needs no padding.
            if (message.Length >= mLastLineLength)
                return message;

            // The padding stops at the console width so it can't push the line past it.
            int lineSizeToCover = Math.Min(mLastLineLength, consoleWidth);
            int paddingSize = lineSizeToCover - message.Length;

            if (paddingSize <= 0)
                return message;

            return message + new string(' ', paddingSize);
        }

        static int mLastLineLength = 0;
        static char[] mProgressChars = new char[] { '-', '\\', '|', '/' };
        static int mProgressRule = 0;
        static StringBuilder mProgressBar = new StringBuilder("[....................]");
    }
}
