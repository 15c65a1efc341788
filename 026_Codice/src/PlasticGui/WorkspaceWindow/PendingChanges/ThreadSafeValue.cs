/*
 * Guards one value with a private lock, so each get or set of Value is atomic across threads; a
 * read followed by a write is not atomic as a whole.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class ThreadSafeValue<T>
    {
        public T Value
        {
            get
            {
                lock (mSyncLock)
                {
                    return mResult;
                }
            }
            set
            {
                lock (mSyncLock)
                {
                    mResult = value;
                }
            }
        }

        T mResult;

        object mSyncLock = new object();
    }
}
