/*
 * Builds the text shown during an update. FixNotificationPath strips the workspace path from a
 * notification, and GetProgressString puts sizes, file counts and speed or remaining time into
 * localized templates. The short GetProgressString overload supplies the current time, the
 * smoothing factor and the localized strings, and turns any exception into a logged error and an
 * empty string. The long overload does the formatting and takes every input as a parameter.
 */
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.Update
{
    public static class UpdateProgressRender
    {
        /// <summary>
        /// Passed unchanged to the speed and remaining-time calculation.
        /// </summary>
        const double SMOOTHING_FACTOR = 0.05;

        /// <summary>
        /// Removes the first occurrence of wkPath plus one following character, clamped to the end
        /// of the text. For example, "Updated C:\wk\src\a.cs" with "C:\wk" is found at index 8, and
        /// removing 6 characters gives "Updated src\a.cs". For "x C:\wk" the count is min(6, 5) =
        /// 5, which leaves "x ". A null notification gives an empty string, and text without the
        /// path is returned unchanged.
        /// </summary>
        public static string FixNotificationPath(string wkPath, string notification)
        {
            if (notification == null)
                return string.Empty;

            int wkPathStart = notification.IndexOf(wkPath);
            if (wkPathStart < 0)
                return notification;

            return notification.Remove(wkPathStart,
                System.Math.Min(wkPath.Length + 1, notification.Length - wkPathStart));
        }

        public static string GetProgressString(
            Codice.Client.Commands.UpdateOperationStatus status,
            Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ProgressData
                progressState)
        {
            try
            {
                return GetProgressString(status, progressState,
                    System.DateTime.Now, SMOOTHING_FACTOR,
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateProgressCalculating),
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateProgressUpdating),
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateProgressSingular),
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateProgressPlural),
                    PlasticLocalization.GetString(PlasticLocalization.Name.RemainingProgressMessage));
            }
            catch (System.Exception ex)
            {
                // Only the message is logged as an error; the stack trace goes to debug level.
                mLog.ErrorFormat(
                    "An error occurred while building update progress message: {0}",
                    ex.Message);

                mLog.DebugFormat("Stacktrace: {0}", ex.StackTrace);
                return string.Empty;
            }
        }

        public static string GetProgressString(
            Codice.Client.Commands.UpdateOperationStatus status,
            Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ProgressData
                progressData,
            System.DateTime now,
            double smoothingFactor,
            string updateProgressCalculatingMessage,
            string updateProgressUpdatingMessage,
            string updateProgressSingularMessage,
            string updateProgressPluralMessage,
            string remainingMessage)
        {
            // With no files known yet, only the calculating or updating message is returned, and
            // the timer is not touched.
            if (status.TotalFiles == 0)
            {
                return status.IsCalculating ?
                    updateProgressCalculatingMessage :
                    updateProgressUpdatingMessage;
            }

            // The timer is started with DateTime.Now rather than the now parameter.
            progressData.StartTimerIfNotStarted(System.DateTime.Now);

            string updatedSize;
            string totalSize;
            Codice.Client.BaseCommands.GetFormattedSizes.ForTransfer(
                status.UpdatedSize, status.TotalSize,
                out updatedSize, out totalSize);

            // Exactly one file selects the singular template. The placeholders are {0} updated
            // size, {1} total size, {2} updated files, {3} total files and {4} the speed and
            // remaining-time text; for example, 3 of 10 files fills {2} with 3 and {3} with 10.
            string message = string.Format(
                status.TotalFiles == 1 ?
                    updateProgressSingularMessage :
                    updateProgressPluralMessage,
                updatedSize,
                totalSize,
                status.UpdatedFiles,
                status.TotalFiles,
                Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ForTransfer(
                    progressData, now,
                    status.TotalSize, status.UpdatedSize,
                    smoothingFactor, remainingMessage));

            // While the update is still calculating, the calculating message is put in front of
            // the progress text, separated by a space.
            return status.IsCalculating ?
                string.Format(
                    "{0} {1}",
                    updateProgressCalculatingMessage,
                    message) :
                message;
        }

        static ILog mLog = LogManager.GetLogger("UpdateProgressRender");
    }
}
