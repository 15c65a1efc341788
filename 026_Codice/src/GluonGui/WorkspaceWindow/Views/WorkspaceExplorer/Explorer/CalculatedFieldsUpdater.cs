/*
 * Computes workspace item status and sizes off the UI thread and delivers them to a callback the
 * caller supplies. Each call cancels the run before it by swapping a cancel token under mSyncLock,
 * so a superseded run does not reach the callback. The StatusLoader instance is shared across runs
 * and receives each new status.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class CalculatedFieldsUpdater
    {
        public StatusLoader StatusLoader { get { return mStatusLoader; } }

        /// <summary>
        /// Locked because the worker thread writes it while the UI thread reads it.
        /// </summary>
        public CalculatedSizes CalculatedSizes
        {
            get
            {
                lock (mSyncLock)
                    return mCalculatedSizes;
            }
            private set
            {
                lock (mSyncLock)
                    mCalculatedSizes = value;
            }
        }

        public CalculatedFieldsUpdater(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mStatusLoader = new StatusLoader();
        }

        public void UpdateStatusAndSize(
            bool bExcludePrivateSizes, bool bExcludePrivate,
            FsReader fsReader, 
            Action<StatusLoader, CalculatedSizes> updateTree)
        {
            Codice.Utils.CancelToken cancelToken = new Codice.Utils.CancelToken();
            // Cancelling and replacing inside one lock keeps overlapping calls from both holding
            // the current slot.
            lock(mSyncLock)
            {
                if (mCurrentRefreshCancelToken != null)
                    mCurrentRefreshCancelToken.Cancel();

                mCurrentRefreshCancelToken = cancelToken;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/
                delegate
                {
                    StatusLoader.ICalculatedStatus calColatedStatus =
                        PlasticGui.Plastic.API.CalculateConfigurationTreeStatus(
                            mWkInfo, bExcludePrivate,
                            fsReader, cancelToken);

                    // Checked after each expensive step so a superseded run stops before
                    // overwriting the shared status or sizes.
                    if (cancelToken.IsCancelled())
                        return;

                    mStatusLoader.SetCalculatedStatus(calColatedStatus);

                    CalculatedSizes calculatedSizes = WorkspaceTreeSizeCalculator.
                        CalculateSizeCacheForWorkspaceTree(mWkInfo, mStatusLoader,
                        bExcludePrivateSizes, fsReader);

                    if (cancelToken.IsCancelled())
                        return;

                    CalculatedSizes = calculatedSizes;
                },
                /*afterOperationDelegate*/
                delegate
                {
                    // Two guards: this run's token was cancelled by a newer call, or another token
                    // now holds the slot. In either case the results are not delivered, and only
                    // the current run clears the slot.
                    if (cancelToken.IsCancelled())
                        return;

                    lock (mSyncLock)
                    {
                        if (mCurrentRefreshCancelToken != cancelToken)
                            return;

                        mCurrentRefreshCancelToken = null;
                    }

                    // A failed run that was not superseded shows its error and skips the callback.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Passes the shared loader and the sizes stored by this run.
                    updateTree(mStatusLoader, CalculatedSizes);
                });
        }

        CalculatedSizes mCalculatedSizes;
        Codice.Utils.CancelToken mCurrentRefreshCancelToken;

        object mSyncLock = new object();

        readonly WorkspaceInfo mWkInfo;
        readonly StatusLoader mStatusLoader;
    }
}
