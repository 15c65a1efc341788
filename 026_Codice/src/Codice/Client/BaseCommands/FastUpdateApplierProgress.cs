/*
 * Tracks fast-update progress: processed operations against a total, downloaded bytes against a
 * total size, and an UpdateOperationStatus snapshot pushed to the notifier. All counters sit
 * behind one lock. Totals grow through IncrementTotal and AddSizeToDownload, and progress is
 * reported through AddToCompleted, AddDownloadedSize and AddDownloadedFile. Raw progress messages
 * are throttled: one is sent when a counter reaches its total, or when it passes the last notified
 * value by more than a step of 10% of the total, with a floor. Download-size messages go only to
 * console commands, while big-file and block text messages skip them.
 */
using Codice.CM.Common;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    internal class FastUpdateApplierProgress : IFastUpdateProgress
    {
        /// <summary>
        /// The status reads as calculating until the first IncrementTotal call. The notifier may be
        /// null, and every notify path checks for that.
        /// </summary>
        internal FastUpdateApplierProgress(ICmdNotifier notifier)
        {
            SetDescription(FastUpdateStageLocalizer.GetLocalizedStage(FastUpdateStage.ApplyingChanges));
            mDownloadDataProgress = new DownloadProgress();
            mNotifier = notifier;
            mStatus = new UpdateOperationStatus();
            mStatus.IsCalculating = true;
        }

        public string GetDescription()
        {
            lock (mSyncLock)
            {
                return mDescription;
            }
        }

        public void SetDescription(string description)
        {
            lock (mSyncLock)
            {
                mDescription = description;
            }
        }

        internal long GetTotal()
        {
            lock (mSyncLock)
            {
                return mTotal;
            }
        }

        /// <summary>
        /// Each call recomputes the notify step from the new total, so the step grows as totals are
        /// added. GetTotal takes the same lock again, which the owning thread may re-enter.
        /// </summary>
        internal void IncrementTotal(long amount)
        {
            lock (mSyncLock)
            {
                mTotal += amount;
                mStatus.TotalFiles += amount;
                mStatus.IsCalculating = false;
                UpdateCompletedIncrementToNotify();
            }
        }

        internal long GetCompleted()
        {
            lock (mSyncLock)
            {
                return mCompleted;
            }
        }

        internal void AddToCompleted(long amount)
        {
            lock (mSyncLock)
            {
                mCompleted += amount;

                if (NeedToNotifyProcessedOperations())
                    NotifyProcessedOperations();
            }
        }

        internal long GetTotalDownloadSize()
        {
            lock (mSyncLock)
            {
                return mDownloadDataProgress.Total;
            }
        }

        /// <summary>
        /// Unlike IncrementTotal, this leaves IsCalculating unchanged.
        /// </summary>
        internal void AddSizeToDownload(long size)
        {
            lock (mSyncLock)
            {
                mDownloadDataProgress.Total += size;
                UpdateDownloadedIncrementToNotify();

                mStatus.TotalSize += size;
            }

            DisplayObject(mStatus);
        }

        internal long GetDownloadedSize()
        {
            lock (mSyncLock)
            {
                return mDownloadDataProgress.Completed;
            }
        }

        internal void AddDownloadedSize(long size)
        {
            lock (mSyncLock)
            {
                mStatus.UpdatedSize += size;
                mDownloadDataProgress.Completed += size;

                if (NeedToNotifyDownloadedSize())
                    NotifyDownloadedSize();
            }

            DisplayObject(mStatus);
        }

        internal void AddDownloadedFile()
        {
            lock (mSyncLock)
            {
                mStatus.UpdatedFiles += 1;
            }

            DisplayObject(mStatus);
        }

        internal double GetDownloadedPerunit()
        {
            lock (mSyncLock)
            {
                return GetCompletedPerUnit(
                mDownloadDataProgress.Total,
                mDownloadDataProgress.Completed);
            }
        }

        /// <summary>
        /// Skipped for console commands, which are the only notifiers that receive the raw
        /// downloaded-size progress.
        /// </summary>
        internal void NotifyDownloadingBigFile(RepositorySpec repSpec, string itemFullPath, long size)
        {
            if (mNotifier is BaseConsoleCmd)
                return;

            NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgressDownloadingBigFile),
                    itemFullPath,
                    Codice.Client.Common.SizeConverter.ConvertToSizeString(size),
                    repSpec));
        }

        internal void NotifyDownloadingBlock(RepositorySpec repSpec, int filesCount, long blockSize)
        {
            if (mNotifier is BaseConsoleCmd)
                return;

            string msg = string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgressDownloadingBlock),
                    filesCount,
                    Codice.Client.Common.SizeConverter.ConvertToSizeString(blockSize),
                    repSpec);

            NotifyMessage(msg);
        }

        private void UpdateDownloadedIncrementToNotify()
        {
            long total = GetTotalDownloadSize();

            mDownloadedIncrementToNotify = GetIncrementToNotify(
                total, MIN_DOWNLOADED_INCREMENT_TO_NOTIFY);
        }

        private void UpdateCompletedIncrementToNotify()
        {
            long total = GetTotal();

            mCompletedIncrementToNotify = GetIncrementToNotify(
                total, MIN_COMPLETED_INCREMENT_TO_NOTIFY);
        }

        /// <summary>
        /// Totals below the floor use the total itself; otherwise the step is 10% of the total, but
        /// never below the floor. With the 50-operation floor, 30 gives 30, 200 gives 50 (20 is
        /// under the floor) and 1000 gives 100. With the 4 MB floor, a 100 MB download gives 10 MB.
        /// </summary>
        private long GetIncrementToNotify(long total, long min)
        {
            if (total < min)
                return total;

            long calculated = (long)(total * NOTIFY_BASE_PER_UNIT_INCREMENT);

            return calculated < min ? min : calculated;
        }

        /// <summary>
        /// Reaching or passing the total always notifies, so the final figure is reported.
        /// Otherwise the downloaded size must exceed the last notified size by more than the step.
        /// </summary>
        private bool NeedToNotifyDownloadedSize()
        {
            // Construction dispenses notifier sometimes
            if (mNotifier == null)
                return false;

            if (!(mNotifier is BaseConsoleCmd))
                return false;

            if (GetDownloadedSize() >= GetTotalDownloadSize())
                return true;

            return GetDownloadedSize() > mLastDonwloadedSizeNotified + mDownloadedIncrementToNotify;
        }

        /// <summary>
        /// Unlike the download check, any non-null notifier qualifies. Once completed reaches the
        /// total, every further AddToCompleted call notifies.
        /// </summary>
        private bool NeedToNotifyProcessedOperations()
        {
            // Construction dispenses notifier sometimes
            if (mNotifier == null)
                return false;

            if (GetCompleted() >= GetTotal())
                return true;

            return GetCompleted() > mLastCompletedOperationsNotified + mCompletedIncrementToNotify;
        }

        private void NotifyDownloadedSize()
        {
            // Construction dispenses notifier sometimes
            if (mNotifier == null)
                return;

            long downloaded = GetDownloadedSize();
            long total = GetTotalDownloadSize();
            double rate = GetDownloadedPerunit();

            string downloadedSizeStr = BaseServices.GetFileSizeStr(downloaded);
            string totalSizeStr = BaseServices.GetFileSizeStr(total);

            // The object array carries the tag, raw values and formatted sizes alongside the
            // localized text.
            mNotifier.NotifyRawMessage(
                GetDownloadedMessage(downloadedSizeStr, totalSizeStr, rate),
                new object[] { DOWNLOAD_PROGRESS_TAG, downloaded, total, rate,
                    downloadedSizeStr, totalSizeStr });

            // The next NeedToNotifyDownloadedSize call measures its step from this recorded size.
            mLastDonwloadedSizeNotified = downloaded;
        }

        private string GetDownloadedMessage(
            string downloadedSize, string totalSize, double downloadedRate)
        {
            // The localized format is fetched once and cached. Its placeholders take the
            // downloaded size, the total size and the per-unit rate.
            if (mDownloadedMsgFormat == null)
                mDownloadedMsgFormat = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdDownloadProgress);

            return string.Format(mDownloadedMsgFormat,
                downloadedSize, totalSize, downloadedRate);
        }

        private void NotifyProcessedOperations()
        {
            // Construction dispenses notifier sometimes
            if (mNotifier == null)
                return;

            long completed = GetCompleted();
            long total = GetTotal();
            // Reads the fields directly; its only caller, AddToCompleted, already holds the lock.
            double rate = GetCompletedPerUnit(mTotal, mCompleted);

            mNotifier.NotifyRawMessage(
                GetProcessedMessage(completed, total, rate),
                new object[] { PROCESSED_PROGRESS_TAG, completed, total, rate });

            mLastCompletedOperationsNotified = completed;
        }

        private void NotifyMessage(string message)
        {
            if (mNotifier == null || message == null)
                return;

            mNotifier.NotifyMessage(message);
        }

        private void DisplayObject(UpdateOperationStatus status)
        {
            if (mNotifier == null)
                return;

            mNotifier.DisplayObject(status);
        }

        string GetProcessedMessage(long completed, long total, double completedRate)
        {
            if (mProcessedMsgFormat == null)
                mProcessedMsgFormat = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdProcessProgress);

            return string.Format(mProcessedMsgFormat,
                completed, total, completedRate);
        }

        /// <summary>
        /// A zero total counts as done only when nothing was completed: 0 of 0 gives 1, and 5 of 0
        /// gives 0. Otherwise the plain ratio is used, so 30 of 120 gives 0.25.
        /// </summary>
        private double GetCompletedPerUnit(long total, long completed)
        {
            if (total == 0)
                return completed == 0 ? 1 : 0;

            return (double)completed / (double)total;
        }

        long mTotal = 0;
        long mCompleted = 0;

        string mDescription;
        object mSyncLock = new object();

        long mLastDonwloadedSizeNotified = 0;
        long mLastCompletedOperationsNotified = 0;

        /// <summary>
        /// Until a total is first set, each step equals its floor.
        /// </summary>
        long mDownloadedIncrementToNotify = MIN_DOWNLOADED_INCREMENT_TO_NOTIFY;
        long mCompletedIncrementToNotify = MIN_COMPLETED_INCREMENT_TO_NOTIFY;

        string mDownloadedMsgFormat = null;
        string mProcessedMsgFormat = null;

        UpdateOperationStatus mStatus;
        ICmdNotifier mNotifier;
        DownloadProgress mDownloadDataProgress;

        /// <summary>
        /// Total and Completed are guarded by mSyncLock like the other counters.
        /// </summary>
        class DownloadProgress
        {
            internal long Total = 0;
            internal long Completed = 0;
        }

        const long MIN_DOWNLOADED_INCREMENT_TO_NOTIFY = 4 * 1024 * 1024; // 4MB
        const long MIN_COMPLETED_INCREMENT_TO_NOTIFY = 50;

        const double NOTIFY_BASE_PER_UNIT_INCREMENT = 0.10; // 10%

        const string DOWNLOAD_PROGRESS_TAG = "UP_DOWN_PROGRESS";
        const string PROCESSED_PROGRESS_TAG = "UP_PROC_PROGRESS";
    }
}
