/*
 * Turns the counters of an UpdateProgress into the status text, progress-bar value and detail line
 * shown while files download. There are two variants. The workspace-update variant uses a speed
 * and remaining-time render based on progressState. The revision-download variant uses a fixed
 * localized format.
 */
using System.IO;

using Codice.Client.BaseCommands;
using static Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using Codice.Client.Commands;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Update;
using ProgressData = Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ProgressData;


namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class UpdateProgressDataCalculator
    {
        /// <summary>
        /// Builds the display data for a workspace update. The bar value comes from the downloaded
        /// size against the total size, and Details names the file being processed.
        /// </summary>
        public static UpdateProgressData CalculateProgressForWorkspaceUpdate(
            string wkPath,
            UpdateProgress progress,
            ProgressData progressState)
        {
            UpdateProgressData data = new UpdateProgressData();

            UpdateOperationStatus status = new UpdateOperationStatus
            {
                UpdatedFiles = progress.DownloadedFiles,
                TotalFiles = progress.FilesToDownload,
                UpdatedSize = progress.DownloadedSize,
                TotalSize = progress.SizeToDownload,
                IsCalculating = progress.IsCalculating,
                IsFinished = progress.IsCanceled
            };

            data.Status = UpdateProgressRender.GetProgressString(status, progressState);
            data.ProgressValue = GetProgressBarPercent.ForTransfer(
                progress.DownloadedSize, progress.SizeToDownload);

            // No current file gives an empty detail line rather than leaving the previous one.
            if (string.IsNullOrEmpty(progress.CurrentFile))
            {
                data.Details = string.Empty;
                return data;
            }

            // A relative current file path returns with Details left at whatever new
            // UpdateProgressData gives it.
            if (!Path.IsPathRooted(progress.CurrentFile))
                return data;

            // A rooted path is converted with CmPathFromWorkspacePath against the workspace root.
            data.Details = WorkspacePath.CmPathFromWorkspacePath(
                progress.CurrentFile, wkPath);

            return data;
        }

        /// <summary>
        /// Builds the display data for a revision download; Details shows only the file name, not a
        /// workspace-relative path.
        /// </summary>
        public static UpdateProgressData CalculateProgressForRevisionDownload(
            UpdateProgress progress)
        {
            UpdateProgressData data = new UpdateProgressData();

            data.Status = GetRevisionDownloadProgress(progress);
            data.ProgressValue = GetProgressBarPercent.ForTransfer(
                progress.DownloadedSize, progress.SizeToDownload);

            if (string.IsNullOrEmpty(progress.CurrentFile))
            {
                data.Details = string.Empty;
                return data;
            }

            data.Details = Path.GetFileName(progress.CurrentFile);
            return data;
        }

        /// <summary>
        /// Formats downloaded and total sizes as readable strings, along with the downloaded and
        /// total file counts.
        /// </summary>
        static string GetRevisionDownloadProgress(UpdateProgress progress)
        {
            return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DownloadFilesProgress,
                    SizeConverter.ConvertToSizeString(progress.DownloadedSize),
                    SizeConverter.ConvertToSizeString(progress.SizeToDownload),
                    progress.DownloadedFiles,
                    progress.FilesToDownload);
        }
    }
}
