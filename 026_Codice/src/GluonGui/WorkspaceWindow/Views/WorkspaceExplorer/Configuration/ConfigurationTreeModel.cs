/*
 * Drives the workspace configuration view. Refresh loads the local and head configuration trees on
 * a background thread and merges them. It then carries the user's earlier checkbox choices over
 * and hands the result to the view, and a second background pass computes directory sizes. Toggle
 * edits checks through a WorkspaceConfigurator that Refresh builds,
 * CalculateCheckedItemSizeAndCount totals what the current checks would download, and Update turns
 * the checks into a reconfiguration run through ConfigurationUpdater. mRoot, the configurator and
 * the default-checked list are only set once a Refresh has completed, and calculated sizes are
 * shared with a worker thread under mSyncLock.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Explorer;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public class ConfigurationTreeModel : UpdateExplorerOperation.IModelOperations
    {
        public bool IsRefreshing { get { return mbIsRefreshing; } }

        /// <summary>
        /// Builds a new searcher on each read over the current mRoot, so a search started before a
        /// Refresh finishes sees the previous tree, or null before the first load.
        /// </summary>
        public ISearchProvider SearchProvider { get
        {
            return new ConfigurationTreeNodeSearcher(mWkInfo, mRoot);
        } }
       
        public ConfigurationTreeModel(
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            IConfigurationTree configurationTree)
        {
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mConfigurationTree = configurationTree;
            mUpdater = new ConfigurationUpdater(mWkInfo);
        }

        /// <summary>
        /// Interface entry point; the help events argument is not passed on to Refresh.
        /// </summary>
        void UpdateExplorerOperation.IModelOperations.RefreshModel(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            Refresh(guiHelp, helpPanel);
        }

        public void Refresh(GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            // On a second or later refresh the current checks are snapshotted so they survive the
            // reload; on the first, mRoot is null and there is nothing to keep.
            if (IsLoaded())
                SaveSettings();

            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Loading));
            // Set before the work starts and cleared on both exits of the completion delegate, the
            // failure path included.
            mbIsRefreshing = true;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    ConfigurationTreeNode localTree = PlasticGui.Plastic.API.GetLocalConfigurationTree(mWkInfo);
                    ConfigurationTreeNode headTree = PlasticGui.Plastic.API.GetHeadConfigurationTree(mWkInfo);

                    // With no head tree, the local tree is used on its own, unmerged.
                    if (headTree == null)
                    {
                        mRoot = localTree;
                        return;
                    }

                    mRoot = ConfigurationTreesMerger.CombineTrees(localTree, headTree);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        // On failure, mRoot, the configurator and the saved snapshot are left as
                        // they were.
                        mbIsRefreshing = false;
                        return;
                    }

                    // Reapplies the checks saved by SaveSettings onto the freshly loaded tree,
                    // then drops the snapshot so a later refresh cannot reuse it; on the first
                    // load the snapshot is null.
                    ConfigurationTreeCheckboxes.Copy(mOldConfigurationTree, mRoot);
                    mOldConfigurationTree = null;
                    // Rebuilt on every refresh because it holds the new root; Toggle depends on
                    // it.
                    mWorkspaceConfigurator = BuildWorkspaceConfigurator(mWkInfo, mRoot);

                    List<FullyCheckedDirectory> prevFullCheckedDirs =
                        FullyCheckedDirectoriesStorage.Load(mWkInfo);

                    // Kept for Update, which passes it to UpdateFullUpdateFlagAfterConfiguration.
                    mNotLoadedNodesCheckedByDefault = mWorkspaceConfigurator.CheckNotLoadedContent(prevFullCheckedDirs);

                    // Filled with whatever sizes the previous size pass cached; fresh sizes reach
                    // the view later through UpdateTreeSizes.
                    mConfigurationTree.FillRoot(mRoot,
                             WkExplorerCalculatedFields.BuildForConfigurationMode(GetCalculatedSizes()));
                    UpdateTreeSizes(mRoot);

                    PlasticGui.Help.ShowHelp.ForGluonWorkspaceConfiguration(guiHelp, mWkInfo, helpPanel, false);
                    // Cleared here, while the size pass started above may still be running.
                    mbIsRefreshing = false;
                });
        }

        /// <summary>
        /// Adds to the caller's values rather than resetting them, so callers pass zeros to get a
        /// plain total. Requires a completed Refresh, since mRoot is dereferenced without a null
        /// check.
        /// </summary>
        public void CalculateCheckedItemSizeAndCount(ref int fileCount, ref long totalSize)
        {
            CalculateCheckedItemSizeAndCountRecursive(mRoot, ref fileCount, ref totalSize);
        }

        /// <summary>
        /// Walks the tree depth first and counts only files that are checked but not yet loaded.
        /// Directories are recursed into but never counted themselves. Example: a folder holding a
        /// checked unloaded 10-byte file, a checked unloaded 20-byte file and a checked loaded file
        /// adds 2 to fileCount and 30 to totalSize.
        /// </summary>
        static void CalculateCheckedItemSizeAndCountRecursive(
            ConfigurationTreeNode node, ref int fileCount, ref long totalSize)
        {
            if (!node.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
            {
                if (child.IsDirectory)
                {
                    CalculateCheckedItemSizeAndCountRecursive(child, ref fileCount, ref totalSize);
                    continue;
                }

                if (!child.IsChecked || child.IsLoaded)
                {
                    continue;
                }

                fileCount++;

                totalSize += child.GetSize();
            }
        }

        public void ShowHelp(GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            PlasticGui.Help.ShowHelp.ForGluonWorkspaceConfiguration(guiHelp, mWkInfo, helpPanel, true);
        }

        /// <summary>
        /// Runs synchronously on the calling thread. Order matters: SetReconfigurationResult
        /// creates the UpdateProgress that GetUpdateProgress returns, so it must come before
        /// Execute; before the first Update that progress is null.
        /// </summary>
        public string Update()
        {
            // Filters the tree against the fully checked directories stored for this workspace.
            ReconfigurationTreeBuilder.Result reconfigurationResult =
                ReconfigurationTreeBuilder.FilterReconfigurationTree(
                    mRoot, FullyCheckedDirectoriesStorage.Load(mWkInfo));

            UpdateFullUpdateFlagAfterConfiguration.Update(
                mWkInfo, mRoot, mNotLoadedNodesCheckedByDefault);

            mUpdater.SetReconfigurationResult(reconfigurationResult);

            ConfigurationUpdatedItems updatedItems = mUpdater.Execute();
            return UpdateReportBuilder.BuildApplyConfigurationReport(updatedItems);
        }

        public UpdateProgress GetUpdateProgress()
        {
            return mUpdater.Progress;
        }

        public void Toggle(ConfigurationTreeNode configurationTreeNode)
        {
            mWorkspaceConfigurator.Toggle(configurationTreeNode);
        }

        /// <summary>
        /// Runs the size calculation off the UI thread and stores it under the lock, then pushes it
        /// to the view in the completion delegate.
        /// </summary>
        private void UpdateTreeSizes(ConfigurationTreeNode rootNode)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                    delegate
                    {
                        SetCalculatedSizes(ConfigurationTreeSizeCalculator.CalculateSizeCacheForConfigureTree(
                            rootNode));
                    },
                    delegate
                    {
                        mConfigurationTree.UpdateTreeSizes(
                            GetCalculatedSizes());
                    });
        }

        /// <summary>
        /// The snapshot is taken with an empty fully-checked list; Refresh copies its checks back
        /// onto the new tree.
        /// </summary>
        void SaveSettings()
        {
            mOldConfigurationTree = ReconfigurationTreeBuilder.FilterReconfigurationTree(
                mRoot, new List<FullyCheckedDirectory>()).Tree;

            mConfigurationTree.SaveSettings();
        }

        WorkspaceConfigurator BuildWorkspaceConfigurator(
            WorkspaceInfo wkInfo, ConfigurationTreeNode configurationTree)
        {
            // Pairs the tree with the workspace's pending changes tree.
            return new WorkspaceConfigurator(
                configurationTree, PlasticGui.Plastic.API.GetChangesTree(wkInfo));
        }

        bool IsLoaded()
        {
            return mRoot != null;
        }

        /// <summary>
        /// Locked because SetCalculatedSizes runs on the size worker thread while the view reads
        /// from the UI thread. Returns null until the first size pass completes.
        /// </summary>
        public CalculatedSizes GetCalculatedSizes()
        {
            lock (mSyncLock)
                return mCalculatedSizes;
        }

        private void SetCalculatedSizes(CalculatedSizes calculatedSizes)
        {
            lock (mSyncLock)
                mCalculatedSizes = calculatedSizes;
        }

        CalculatedSizes mCalculatedSizes;
        ConfigurationTreeNode mRoot;
        ConfigurationTreeNode mOldConfigurationTree;

        WorkspaceConfigurator mWorkspaceConfigurator;
        List<ConfigurationTreeNode> mNotLoadedNodesCheckedByDefault;

        bool mbIsRefreshing;

        readonly object mSyncLock = new object();
        readonly ConfigurationUpdater mUpdater;

        readonly IConfigurationTree mConfigurationTree;
        readonly IProgressControls mProgressControls;
        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// Implemented by the view: SaveSettings is called before a reload, FillRoot with the new
        /// tree, and UpdateTreeSizes once sizes are ready.
        /// </summary>
        public interface IConfigurationTree
        {
            void SaveSettings();
            void FillRoot(ConfigurationTreeNode root, WkExplorerCalculatedFields wkExplorerCalculatedFields);
            void UpdateTreeSizes(CalculatedSizes calculatedSizes);
        }
    }
}
