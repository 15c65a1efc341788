/*
 * Builds one display snapshot of checkin or shelve upload progress: a status line, total and
 * current-block size texts, and two percent values. The texts come from the render object and the
 * percents from GetProgressBarPercent. A single tick count is shared by the two time-dependent
 * render calls. Any percent outside 0..100 is replaced with 1 before the snapshot is returned.
 */
using Codice.Client.BaseCommands;
using static Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using Codice.Client.BaseCommands.CheckIn.Progress;
using Codice.Client.GameUI.Checkin;
using PlasticGui.WorkspaceWindow;
using ProgressData = Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ProgressData;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public static class CheckinProgressDataCalculator
    {
        public static CheckinProgressData CalculateProgress(
            CheckinProgress progress,
            ProgressData progressState,
            CheckinUploadProgressRender render,
            string wkPath,
            bool bIsShelve)
        {
            // Read once so that the decision to show the current block and the text for that block
            // are computed for the same instant.
            int iCurrentTime = System.Environment.TickCount;

            CheckinProgressData result = new CheckinProgressData();

            // This is only the default text; it is overwritten further down when the render
            // returns non-empty info for the current file.
            result.ProgressText = bIsShelve ?
                progress.GetStatusStringForShelve() :
                progress.GetStatusStringForCheckin();

            result.TotalProgressText = render.GetUploadSize(
                progress.UploadedSize,
                progress.SizeToUpload,
                progressState);

            result.TotalProgressValue = GetProgressBarPercent.ForTransfer(
                progress.UploadedSize,
                progress.SizeToUpload);

            result.bShowCurrentBlock = render.NeedShowCurrentBlockForUploadProgress(
                progress.UploadedSize,
                progress.SizeToUpload,
                progress.CurrentCheckinBlock,
                iCurrentTime);

            string currentFileInfo = render.GetCurrentFileInfo(
                progress.CurrentCheckinBlock,
                wkPath);
            // A null or empty result keeps the status string chosen above.
            if (!string.IsNullOrEmpty(currentFileInfo))
                result.ProgressText = currentFileInfo;

            result.CurrentBlockProgressValue = GetProgressBarPercent.ForTransfer(
                progress.CurrentCheckinBlock.UploadedSize,
                progress.CurrentCheckinBlock.BlockSize);

            result.CurrentBlockText = render.GetCurrentBlockUploadSize(
                progress.CurrentCheckinBlock, iCurrentTime);

            // A value such as -5 or 150 becomes 1, not 0 or 100, so the bar shows a small sliver
            // instead of the raw value.
            if (!IsValidValue(result.TotalProgressValue))
                result.TotalProgressValue = 1;

            if (!IsValidValue(result.CurrentBlockProgressValue))
                result.CurrentBlockProgressValue = 1;

            return result;
        }

        /// <summary>
        /// Both bounds are inclusive, so 0 and 100 pass unchanged.
        /// </summary>
        static bool IsValidValue(int value)
        {
            return value >= 0 && value <= 100;
        }
    }
}
