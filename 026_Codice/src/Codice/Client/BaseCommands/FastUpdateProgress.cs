using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Progress of a fast update: the stage it is in, told to the user as it starts. Applying
    /// the changes has its own detailed progress; the other stages only have a description.
    /// </summary>
    public class FastUpdateProgress
    {
        public FastUpdateProgress(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>
        /// Returns false when the update was cancelled, so the next stage must not start.
        /// </summary>
        public bool NextFastUpdateStage(FastUpdateStage stage)
        {
            lock (mLock)
            {
                if (mbCancelled)
                    return false;

                mCurrentProgress = stage == FastUpdateStage.ApplyingChanges ?
                    new FastUpdateApplierProgress(mNotifier) :
                    new StageProgress(
                        FastUpdateStageLocalizer.GetLocalizedStage(stage));
            }

            if (mNotifier != null)
                mNotifier.NotifyMessage(mCurrentProgress.GetDescription());

            return true;
        }

        public IFastUpdateProgress GetCurrentProgress()
        {
            lock (mLock)
                return mCurrentProgress;
        }

        public void Cancel()
        {
            lock (mLock)
                mbCancelled = true;
        }

        public bool IsCancelled()
        {
            lock (mLock)
                return mbCancelled;
        }

        class StageProgress : IFastUpdateProgress
        {
            internal StageProgress(string description)
            {
                mDescription = description;
            }

            public string GetDescription()
            {
                return mDescription;
            }

            public void SetDescription(string description)
            {
                mDescription = description;
            }

            string mDescription;
        }

        readonly ICmdNotifier mNotifier;
        readonly object mLock = new object();
        IFastUpdateProgress mCurrentProgress;
        bool mbCancelled;
    }
}
