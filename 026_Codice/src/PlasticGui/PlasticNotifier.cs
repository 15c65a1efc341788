/*
 * Keeps only the latest message reported by a running command or progress event, plus a cancel
 * flag that a caller can set from another thread. The command side writes through the ICmdNotifier
 * and IProgressNotifier methods, and each write replaces mLog rather than appending to it; a
 * reader polls Log to show the current text. Cancellation flows the other way: setting Cancel has
 * an effect only when the next SetProgressElement call copies the flag into the event arguments.
 * Every read and write of the two fields goes through mSyncLock.
 */
using System;
using System.Text;

using Codice.Client.Commands;

namespace PlasticGui
{
    public class PlasticNotifier : IProgressNotifier, ICmdNotifier
    {
        public string Log
        {
            get
            {
                lock (mSyncLock)
                {
                    return mLog;
                }
            }
        }

        public bool Cancel
        {
            get
            {
                lock (mSyncLock)
                {
                    return mbCanceled;
                }
            }

            set
            {
                lock (mSyncLock)
                {
                    mbCanceled = value;
                }
            }
        }

        /// <summary>
        /// A null argument is ignored, leaving both the log and the event untouched. Otherwise the
        /// stored cancel flag is handed back to the operation through e.Cancel before its text is
        /// recorded.
        /// </summary>
        public void SetProgressElement(ProgressEventArgs e)
        {
            lock (mSyncLock)
            {
                if (e == null)
                    return;

                e.Cancel = mbCanceled;
                mLog = e.ProgressText;
            }
        }

        public void NotifyProgress() { }
        public void SetProgressTotalWork(int totalElements) { }

        void ICmdNotifier.SetEncoding(Encoding encoding) { }
        void ICmdNotifier.NotifyMessage(string msg)
        {
            lock (mSyncLock)
            {
                mLog = msg;
            }
        }

        void ICmdNotifier.NotifyMessageWrite(string msg)
        {
            lock (mSyncLock)
            {
                mLog = msg;
            }
        }

        void ICmdNotifier.NotifyRawMessage(string msg, params object[] rawFields)
        {
            lock (mSyncLock)
            {
                mLog = string.Format(msg, rawFields);
            }
        }

        void ICmdNotifier.NotifyError(string msg)
        {
            lock(mSyncLock)
            {
                mLog = msg;
            }
        }

        void ICmdNotifier.NotifyRawError(string msg, params object[] rawFields)
        {
            lock (mSyncLock)
            {
                mLog = msg;
            }
        }

        void ICmdNotifier.DisplayObject(object obj) { }
        /// <summary>
        /// The exception is thrown again, so failures reach the caller of the command instead of
        /// landing in Log.
        /// </summary>
        void ICmdNotifier.NotifyException(Exception ex, object obj)
        {
            throw ex;
        }

        string mLog;

        bool mbCanceled = false;

        object mSyncLock = new object();
    }
}
