/*
 * Drives the workspace explorer view. Refresh reloads filters and fetches the configuration tree
 * on one waiter, while CalculatedFieldsUpdater computes status and sizes on another. The tree is
 * filled as soon as it arrives with whatever status and sizes are already cached, and the status
 * pass later updates it through IExplorerTree.UpdateTreeStatusAndSizes. Children are fetched
 * lazily through GetChildren using the current private-items setting, and the settings toggles set
 * a flag and refresh again. Update runs the OutOfDateUpdater and builds a report.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Trees;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class ExplorerTreeModel : UpdateExplorerOperation.IModelOperations
    {
        public StatusLoader StatusLoader { get { return mCalculatedFieldsUpdater.StatusLoader; } }
        public bool IsRefreshing { get { return mbIsRefreshing; } }
        public CalculatedSizes CalculatedSizes { get { return mCalculatedFieldsUpdater.CalculatedSizes; } }

        public ExplorerTreeModel(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            IExplorerTree explorerTree,
            IToolLauncher xMergeLauncher,
            bool bArePrivateItemsHidden,
            bool bArePrivateSizesExcluded)
        {
            mRepSpec = repSpec;
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mExplorerTree = explorerTree;
            mbExcludePrivateSizes = bArePrivateSizesExcluded;
            mbArePrivateItemsHidden = bArePrivateItemsHidden;
            mUpdater = new OutOfDateUpdater(mWkInfo, xMergeLauncher);
            mTreeFsReader = new TreeExplorerFsReader(mWkInfo);
            mCalculatedFieldsUpdater = new CalculatedFieldsUpdater(mWkInfo);
        }

        /// <summary>
        /// isModal only selects the waiter for the tree load; the status and size pass always uses
        /// its own waiter.
        /// </summary>
        public void Refresh(bool isModal, GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Loading));

            // View settings are saved before the tree is replaced.
            mExplorerTree.SaveSettings();

            mbIsRefreshing = true;

            // Started first and runs independently, and a new call cancels any pass still running
            // from an earlier refresh. The fs reader is refreshed here, and GetChildren later
            // reads it with GetFsReader.
            mCalculatedFieldsUpdater.UpdateStatusAndSize(mbExcludePrivateSizes, mbArePrivateItemsHidden,
                mTreeFsReader.RefreshFsReader(),
                /*updateTree*/
                (StatusLoader status, CalculatedSizes sizes) =>
                    mExplorerTree.UpdateTreeStatusAndSizes(status, sizes));

            // Written by the worker delegate and read by the completion delegate, which runs after
            // it.
            ConfigurationTreeNode root = null;

            IThreadWaiter waiter = isModal ?
                ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    FilterManager.Get().Reload(mWkInfo);
                    root = PlasticGui.Plastic.API.GetConfigurationTree(mWkInfo);
                },
                /*afterOperationDelegate*/delegate
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.HideProgress();
                        mbIsRefreshing = false;

                        // Errors that ConnectionChecker marks as an invalid client version get no
                        // error dialog here; progress and the flag are still reset.
                        if (ConnectionChecker.IsInValidClientVersion(waiter.Exception))
                            return;

                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    try
                    {
                        // Uses the status and sizes cached so far, which may come from a previous
                        // refresh or be absent on the first; the pass started above supplies fresh
                        // ones.
                        mExplorerTree.FillRoot(root, BuildCalculatedFields());
                        PlasticGui.Help.ShowHelp.ForGluonWorkspaceExplorer(
                            guiHelpEvents, guiHelp, mWkInfo, helpPanel, false);
                    }
                    catch (Exception e)
                    {
                        if (ConnectionChecker.IsInValidClientVersion(e))
                            return;

                        ExceptionsHandler.DisplayException(e);
                    }
                    finally
                    {
                        // Runs on success, on a caught error and on the early return alike, so the
                        // progress indicator and flag are always reset.
                        mProgressControls.HideProgress();
                        mbIsRefreshing = false;
                    }
                });
        }

        public void ShowHelp(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            PlasticGui.Help.ShowHelp.ForGluonWorkspaceExplorer(
                guiHelpEvents, guiHelp, mWkInfo, helpPanel, true);
        }

        void UpdateExplorerOperation.IModelOperations.RefreshModel(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            Refresh(false, guiHelpEvents, guiHelp, helpPanel);
        }

        /// <summary>
        /// Fetches one directory level on demand, using the current hide-private setting and the fs
        /// reader prepared by the last Refresh.
        /// </summary>
        public List<ConfigurationTreeNode> GetChildren(MountPoint mount, string fullPath)
        {
            return PlasticGui.Plastic.API.GetConfigurationTreeNodeChildren(
                mWkInfo, mount, fullPath,
                mbArePrivateItemsHidden,
                mTreeFsReader.GetFsReader());
        }

        /// <summary>
        /// Runs synchronously and passes the workspace client path to the report builder.
        /// </summary>
        string UpdateExplorerOperation.IModelOperations.Update()
        {
            List<OutOfDateItemsByMount> updatedItems = mUpdater.Execute();

            return UpdateReportBuilder.BuildUpdateWorkspaceReport(
                updatedItems, mWkInfo.ClientPath);
        }

        UpdateProgress UpdateExplorerOperation.IModelOperations.GetUpdateProgress()
        {
            return mUpdater.Progress;
        }

        /// <summary>
        /// Resolves the mount point from the workspace client path, not from fullPath, then returns
        /// the first child whose name matches by PathHelper.IsSameName. Returns null when the
        /// listing is null or empty, or when nothing matches.
        /// </summary>
        public ConfigurationTreeNode GetChild(string fullPath, string childName)
        {
            MountPoint mount = WorkspaceTreeLoader.GetMountPointFromPath(
                mWkInfo, mWkInfo.ClientPath);
            List<ConfigurationTreeNode> children = GetChildren(mount, fullPath);

            if (children == null || children.Count == 0)
                return null;

            foreach (ConfigurationTreeNode child in children)
            {
                if (PathHelper.IsSameName(child.Name, childName))
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Combines the shared status loader with the cached sizes, which are null until the first
        /// status pass stores them.
        /// </summary>
        public WkExplorerCalculatedFields BuildCalculatedFields()
        {
            return WkExplorerCalculatedFields.BuildForExplorerMode(
                mCalculatedFieldsUpdater.StatusLoader, mCalculatedFieldsUpdater.CalculatedSizes);
        }

        /// <summary>
        /// This and the two methods below change a flag and rerun a non-modal Refresh, so the new
        /// setting reaches both the tree load and the status and size pass.
        /// </summary>
        public void HidePrivateItems(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mbArePrivateItemsHidden = true;
            Refresh(false, guiHelpEvents, guiHelp, helpPanel);
        }

        public void ShowPrivateItems(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mbArePrivateItemsHidden = false;
            Refresh(false, guiHelpEvents, guiHelp, helpPanel);
        }

        public void RecalculateSizes(
            bool bExcludePrivate, 
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mbExcludePrivateSizes = bExcludePrivate;
            Refresh(false, guiHelpEvents, guiHelp, helpPanel);
        }

        bool mbExcludePrivateSizes;
        bool mbArePrivateItemsHidden;
        bool mbIsRefreshing;

        readonly OutOfDateUpdater mUpdater;

        readonly IExplorerTree mExplorerTree;
        readonly IProgressControls mProgressControls;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly TreeExplorerFsReader mTreeFsReader;
        readonly CalculatedFieldsUpdater mCalculatedFieldsUpdater;

        /// <summary>
        /// Implemented by the view: SaveSettings is called before a reload, FillRoot with the
        /// fetched root, and UpdateTreeStatusAndSizes when the background pass finishes.
        /// </summary>
        public interface IExplorerTree
        {
            void SaveSettings();
            void FillRoot(ConfigurationTreeNode root, WkExplorerCalculatedFields wkExplorerCalculatedFields);
            void UpdateTreeStatusAndSizes(StatusLoader statusLoader, CalculatedSizes calculatedSizes);
        }
    }
}
