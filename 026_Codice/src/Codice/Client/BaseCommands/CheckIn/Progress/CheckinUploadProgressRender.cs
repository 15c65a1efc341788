using System;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.CheckIn.Progress
{
    /// <summary>
    /// Builds the texts shown while a check-in uploads its data, from the messages it is given
    /// (parallel upload, number of threads, uploading files, uploading file data, "of",
    /// remaining time): the total as "uploaded of total" with speed and remaining time, the file
    /// or files the current block carries, and the current block's own "uploaded of size". The
    /// current block's bar is only worth showing for a single-thread block that has been uploading
    /// for a while (BLOCK_SHOW_DELAY_MS): short blocks would only flicker.
    /// </summary>
    public class CheckinUploadProgressRender
    {
        public CheckinUploadProgressRender(
            string parallelMessage,
            string numThreadsMessage,
            string uploadingFilesMessage,
            string uploadingFileDataMessage,
            string ofMessage,
            string remainingMessage)
        {
            mParallelMessage = parallelMessage;
            mNumThreadsMessage = numThreadsMessage;
            mUploadingFilesMessage = uploadingFilesMessage;
            mUploadingFileDataMessage = uploadingFileDataMessage;
            mOfMessage = ofMessage;
            mRemainingMessage = remainingMessage;
        }

        /// <summary>
        /// "1.50 of 3.00 MB" followed by the speed and remaining time; empty until there is
        /// something to upload.
        /// </summary>
        public string GetUploadSize(
            long uploadedSize,
            long sizeToUpload,
            BuildProgressSpeedAndRemainingTime.ProgressData progressData)
        {
            if (sizeToUpload <= 0)
                return string.Empty;

            progressData.StartTimerIfNotStarted(DateTime.Now);

            string speedAndRemaining = BuildProgressSpeedAndRemainingTime.ForTransfer(
                progressData, DateTime.Now, sizeToUpload, uploadedSize,
                SMOOTHING_FACTOR, mRemainingMessage);

            return JoinNotEmpty(FormatTransfer(uploadedSize, sizeToUpload), speedAndRemaining);
        }

        public bool NeedShowCurrentBlockForUploadProgress(
            long uploadedSize,
            long sizeToUpload,
            CurrentUploadBlock currentBlock,
            int currentTime)
        {
            if (currentBlock.IsMultiThreadUpload() || currentBlock.BlockSize <= 0 ||
                uploadedSize >= sizeToUpload)
            {
                mbBlockTracked = false;
                return false;
            }

            if (!mbBlockTracked || mTrackedBlockNumber != currentBlock.BlockNumber ||
                mTrackedBlockPath != currentBlock.Path)
            {
                mbBlockTracked = true;
                mTrackedBlockNumber = currentBlock.BlockNumber;
                mTrackedBlockPath = currentBlock.Path;
                mTrackedBlockStartTime = currentTime;
            }

            return currentTime - mTrackedBlockStartTime >= BLOCK_SHOW_DELAY_MS;
        }

        /// <summary>
        /// For a parallel upload, the parallel message and the number of threads; for a block of
        /// several files, the uploading files message and their count; for one file, the
        /// uploading file data message and the file's path relative to the workspace. Empty when
        /// the block names nothing.
        /// </summary>
        public string GetCurrentFileInfo(CurrentUploadBlock currentBlock, string wkPath)
        {
            if (currentBlock.IsMultiThreadUpload())
            {
                return JoinNotEmpty(mParallelMessage, JoinNotEmpty(
                    mNumThreadsMessage,
                    currentBlock.GetMultiThreadUploadThreads().ToString()));
            }

            if (currentBlock.FileCount > 1)
                return JoinNotEmpty(mUploadingFilesMessage, currentBlock.FileCount.ToString());

            if (string.IsNullOrEmpty(currentBlock.Path))
                return string.Empty;

            return JoinNotEmpty(
                mUploadingFileDataMessage, GetRelativePath(currentBlock.Path, wkPath));
        }

        public string GetCurrentBlockUploadSize(CurrentUploadBlock currentBlock, int currentTime)
        {
            if (currentBlock.BlockSize <= 0)
                return string.Empty;

            return FormatTransfer(currentBlock.UploadedSize, currentBlock.BlockSize);
        }

        string FormatTransfer(long transferredSize, long totalSize)
        {
            string transferred;
            string total;
            GetFormattedSizes.ForTransfer(transferredSize, totalSize, out transferred, out total);

            return string.Format("{0} {1} {2}", transferred.Trim(), mOfMessage, total);
        }

        static string GetRelativePath(string path, string wkPath)
        {
            if (string.IsNullOrEmpty(wkPath) || !path.StartsWith(wkPath))
                return path;

            return path.Substring(wkPath.Length).TrimStart('/', '\\');
        }

        static string JoinNotEmpty(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
                return second ?? string.Empty;

            if (string.IsNullOrEmpty(second))
                return first;

            return first + " " + second;
        }

        bool mbBlockTracked;
        int mTrackedBlockNumber;
        string mTrackedBlockPath;
        int mTrackedBlockStartTime;

        readonly string mParallelMessage;
        readonly string mNumThreadsMessage;
        readonly string mUploadingFilesMessage;
        readonly string mUploadingFileDataMessage;
        readonly string mOfMessage;
        readonly string mRemainingMessage;

        const double SMOOTHING_FACTOR = 0.05;
        const int BLOCK_SHOW_DELAY_MS = 1000;
    }
}
