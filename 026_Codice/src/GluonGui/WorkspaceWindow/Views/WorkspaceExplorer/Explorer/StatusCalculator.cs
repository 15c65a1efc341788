/*
 * Computes the status of every node in a workspace and packages it as a CalculatedStatus for
 * StatusLoader. The head remote tree and the local tree are loaded first. Then, under the
 * workspace tree reader lock, a changed-items cache is built from the internal changed tree. The
 * searcher is built from all of these. Any exception from that later stage becomes an error
 * message carried in the result instead of propagating.
 */
using Codice;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Status;
using Codice.Client.GameUI.Trees;
using Codice.CM.Common;
using Codice.Utils;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    /// <summary>
    /// Immutable pairing of a status searcher and an error message, read through the StatusLoader
    /// interface. When the error message is non-empty, the searcher is null, and StatusLoader
    /// checks the message before asking for any status.
    /// </summary>
    public class CalculatedStatus : StatusLoader.ICalculatedStatus
    {
        LocalConfigurationNodeStatus StatusLoader.ICalculatedStatus.GetStatus(
            ConfigurationTreeNode node)
        {
            lock (mSyncLock)
            {
                return mSearcher.GetStatus(node);
            }
        }

        string StatusLoader.ICalculatedStatus.GetErrorMessage()
        {
            lock (mSyncLock)
            {
                return mErrorMessage;
            }
        }

        internal CalculatedStatus(
            CachedStatusSearcher searcher, 
            string errorMessage)
        {
            mSearcher = searcher;
            mErrorMessage = errorMessage;
        }

        readonly CachedStatusSearcher mSearcher;
        readonly string mErrorMessage;
        readonly object mSyncLock = new object();
    }

    public static class StatusCalculator
    {
        public static CalculatedStatus CalculateStatus(
            WorkspaceInfo wkInfo,
            bool bSkipPrivate,
            FsReader fsReader,
            CancelToken cancelToken)
        {
            // Empty, not null, means "no error"; StatusLoader tests with IsNullOrEmpty, so either
            // works there.
            string errorMessage = string.Empty;
            CachedStatusSearcher searcher = null;

            // Both trees are loaded outside the try, so a failure here propagates to the caller
            // rather than becoming an error message.
            ConfigurationTreeNode remoteTree =
                TreeLoader.GetHeadConfigurationTree(wkInfo);

            ConfigurationTreeNode localTree =
                LocalConfigurationTreeLoader.GetLocalTree(wkInfo);

            try
            {
                StatusChangedCache changedCache;

                IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

                // The reader lock is held only while the internal changed tree is read into the
                // cache. The finally releases it even if Build throws.
                wkTreeHandler.AcquireReaderLock(wkInfo);

                try
                {
                    changedCache = StatusChangedCache.Build(
                        localTree.Mount.Id,
                        WorkspaceTreeLoader.UnsafeGetInternalChangedTree(wkInfo));
                }
                finally
                {
                    wkTreeHandler.ReleaseReaderLock(wkInfo);
                }

                searcher = CachedStatusSearcher.Build(
                    wkInfo,
                    remoteTree,
                    localTree,
                    changedCache,
                    bSkipPrivate,
                    fsReader,
                    bSkipPrivate ? null :
                        WkIgnoredFilesFilter.CreateForWorkspace(
                            GlobalConfig.Instance,
                            wkInfo.ClientPath,
                            /*bDoNotRefreshNeverAskAgainPatterns*/ true),
                    cancelToken);
            }
            catch (System.Exception e)
            {
                // The searcher stays null here, and the returned status reports only this message.
                errorMessage = ExceptionsHandler.GetCorrectExceptionMessage(e);
            }

            return new CalculatedStatus(searcher, errorMessage);
        }
    }
}
