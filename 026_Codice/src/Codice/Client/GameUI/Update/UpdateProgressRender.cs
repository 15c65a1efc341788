/*
 * Turns an UpdateProgress into a single status line. It is empty while paused, the calculating
 * text while calculating, and the updating text when there are no files to download. Otherwise the
 * format receives downloaded and total size, downloaded and total files, and applied and total
 * operations. The first overload looks up the localized texts, and the second takes them as
 * parameters.
 */
using Codice.Client.Common;
using Codice.Client.BaseCommands;

namespace Codice.Client.GameUI.Update
{
    public class UpdateProgressRender
    {
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetProgressString(UpdateProgress progress)
        {
            return GetProgressString(
                progress,
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgressCalculating),
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgressUpdating),
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgress));
        }

        public static string GetProgressString(
            UpdateProgress progress,
            string updateProgressCalculatingMessage,
            string updateProgressUpdatingMessage,
            string updateProgressMessage)
        {
            if (progress.IsPaused)
                return string.Empty;

            if (progress.IsCalculating)
                return updateProgressCalculatingMessage;

            // A progress with zero files to download uses the plain updating text instead of
            // counts.
            if (progress.FilesToDownload == 0)
                return updateProgressUpdatingMessage;

            // Format arguments: {0} downloaded size and {1} total size, both as size strings, then
            // {2} and {3} file counts, then {4} and {5} operation counts.
            return string.Format(
                updateProgressMessage,
                SizeConverter.ConvertToSizeString(progress.DownloadedSize),
                SizeConverter.ConvertToSizeString(progress.SizeToDownload),
                progress.DownloadedFiles,
                progress.FilesToDownload,
                progress.AppliedOperations,
                progress.OperationsToApply);
        }
    }
}
