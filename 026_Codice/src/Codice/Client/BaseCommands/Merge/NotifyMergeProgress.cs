/*
 * Forwards merge progress events to an optional notifier and keeps the cancel flag from the last
 * event it forwarded. With a null notifier SetProgress does nothing and Canceled stays false. The
 * flag is volatile, so a read on another thread sees the latest write.
 */
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    internal class NotifyMergeProgress
    {
        internal NotifyMergeProgress(IProgressNotifier progressNotifier)
        {
            mProgressNotifier = progressNotifier;
        }

        internal bool Canceled { get { return mCanceled; } }

        internal void SetProgress(ProgressEventArgs e)
        {
            if (mProgressNotifier == null)
                return;

            mProgressNotifier.SetProgressElement(e);
            mCanceled = e.Cancel;
        }

        readonly IProgressNotifier mProgressNotifier;
        volatile bool mCanceled = false;
    }
}
