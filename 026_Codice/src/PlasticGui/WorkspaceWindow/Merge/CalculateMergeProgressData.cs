/*
 * Turns an update progress snapshot into the status text, percentage and detail text shown during
 * a merge.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class CalculateMergeProgressData
    {
        public static ProgressData FromProgress(UpdateProgress progress)
        {
            ProgressData result = new ProgressData();

            // A null snapshot yields empty texts and leaves ProgressValue at its default.
            if (progress == null)
            {
                result.Status = string.Empty;
                result.Details = string.Empty;
                return result;
            }

            result.Status = PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdatingProgressStatus,
                SizeConverter.ConvertToSizeString(progress.DownloadedSize),
                SizeConverter.ConvertToSizeString(progress.SizeToDownload),
                progress.DownloadedFiles,
                progress.FilesToDownload,
                progress.AppliedOperations,
                progress.OperationsToApply);

            // The bar follows downloaded bytes only; file and operation counts appear only in the
            // status text.
            result.ProgressValue = GetProgressBarPercent.ForTransfer(
                progress.DownloadedSize, progress.SizeToDownload);

            if (string.IsNullOrEmpty(progress.CurrentFile))
            {
                result.Details = string.Empty;
                return result;
            }

            // Rooted paths are cut to the file name. For example, a rooted path ending in
            // dir/a.txt shows as a.txt. Relative paths are shown whole with a separate message.
            if (Path.IsPathRooted(progress.CurrentFile))
            {
                result.Details = PlasticLocalization.GetString(
                    PlasticLocalization.Name.UpdatingProgressDetails,
                        Path.GetFileName(progress.CurrentFile),
                        SizeConverter.ConvertToSizeString(progress.CurrentSize));
                return result;
            }

            result.Details = PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdatingProgressRelativeFileDetails,
                progress.CurrentFile,
                SizeConverter.ConvertToSizeString(progress.CurrentSize));

            return result;
        }
    }
}
