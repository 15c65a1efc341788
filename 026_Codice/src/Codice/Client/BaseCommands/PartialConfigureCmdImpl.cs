using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Explorer;
using Codice.Client.GameUI.Trees;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Changes what a partial workspace loads, the way the workspace configuration view does:
    /// each configured path ("/src", "/doc/a.txt"), in order, is checked (loaded) or unchecked
    /// (unloaded) in the tree of the loaded and head items; a checked directory is also fully
    /// checked, so its new children come with later updates, and an unchecked one stops being
    /// so. The resulting configuration is then applied: the newly checked items are downloaded
    /// and the unchecked ones removed from the workspace. A path that does not exist, or a pick
    /// the configurator refuses, fails the run unless bIgnoreFailed, which records it in
    /// Progress.ErrorMessages and goes on.
    /// </summary>
    public class PartialConfigureCmdImpl : CmdImpl
    {
        public PartialConfigureCmdImpl(ICmdNotifier notifier)
            : this(notifier, new UpdateProgress())
        {
        }

        public PartialConfigureCmdImpl(ICmdNotifier notifier, UpdateProgress progress)
            : base(notifier)
        {
            mProgress = progress;
        }

        public UpdateProgress Progress { get { return mProgress; } }

        /// <summary>
        /// Only rewrites the fully checked directories from the paths, on the head tree; nothing
        /// is loaded or unloaded.
        /// </summary>
        public static void RestoreFullDirectories(
            WorkspaceInfo wkInfo, List<ConfiguredPath> paths, bool bIgnoreCase)
        {
            ConfigurationTreeNode headTree = TreeLoader.GetHeadConfigurationTree(wkInfo);

            FullyCheckedDirectoriesStorage.Save(
                wkInfo, CalculateFullDirectories.Calculate(headTree, paths, bIgnoreCase));
        }

        public ConfigurationUpdatedItems PartialConfigure(
            WorkspaceInfo wkInfo,
            bool bIgnoreCase,
            List<ConfiguredPath> paths,
            bool bIgnoreFailed)
        {
            ConfigurationTreeNode localTree = LocalConfigurationTreeLoader.GetLocalTree(wkInfo);
            ConfigurationTreeNode headTree = TreeLoader.GetHeadConfigurationTree(wkInfo);

            ConfigurationTreeNode root = headTree == null ?
                localTree : ConfigurationTreesMerger.CombineTrees(localTree, headTree);

            WorkspaceConfigurator configurator = new WorkspaceConfigurator(
                root, CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo));

            foreach (ConfiguredPath path in paths)
                Configure(configurator, root, path, bIgnoreCase, bIgnoreFailed);

            List<FullyCheckedDirectory> fullyCheckedDirs = CalculateFullyCheckedDirs(
                FullyCheckedDirectoriesStorage.Load(wkInfo), root, paths, bIgnoreCase);

            ReconfigurationTreeBuilder.Result reconfiguration =
                ReconfigurationTreeBuilder.FilterReconfigurationTree(root, fullyCheckedDirs);

            IUpdateDownloader downloader = BuildUpdateDownloader.ForWorkspace(
                wkInfo, CmConnection.Get().GetWorkspaceTreeHandler(), mProgress);

            ConfigurationUpdate update = new ConfigurationUpdate(
                wkInfo, downloader, reconfiguration.FullyCheckedDirectories, mProgress);

            return update.Run(reconfiguration.Tree);
        }

        void Configure(
            WorkspaceConfigurator configurator,
            ConfigurationTreeNode root,
            ConfiguredPath path,
            bool bIgnoreCase,
            bool bIgnoreFailed)
        {
            ConfigurationTreeNode node = FindNode(root, path.Path, bIgnoreCase);

            if (node == null)
            {
                CmClientException notFound = new CmClientException("ITEM_NOT_FOUND", path.Path);

                if (!bIgnoreFailed)
                    throw notFound;

                mProgress.ErrorMessages.Add(new ErrorMessage(path.Path, notFound.Message));
                return;
            }

            if (node.IsChecked == path.IsChecked)
                return;

            try
            {
                if (path.IsChecked)
                    configurator.Check(node);
                else
                    configurator.Uncheck(node);
            }
            catch (CmConfigurationClientException ex)
            {
                if (!bIgnoreFailed)
                    throw;

                mProgress.ErrorMessages.Add(new ErrorMessage(path.Path, ex.Message));
            }
        }

        /// <summary>
        /// The stored fully checked directories, changed by the paths in order: the directories
        /// of a checked path are added, those of an unchecked path removed.
        /// </summary>
        static List<FullyCheckedDirectory> CalculateFullyCheckedDirs(
            List<FullyCheckedDirectory> storedDirs,
            ConfigurationTreeNode root,
            List<ConfiguredPath> paths,
            bool bIgnoreCase)
        {
            HashSet<FullyCheckedDirectory> result = new HashSet<FullyCheckedDirectory>(
                storedDirs, new FullyCheckedDirectoryComparer());

            foreach (ConfiguredPath path in paths)
            {
                List<FullyCheckedDirectory> dirs = CalculateFullDirectories.Calculate(
                    root,
                    new List<ConfiguredPath>() { new ConfiguredPath(path.Path, true) },
                    bIgnoreCase);

                foreach (FullyCheckedDirectory dir in dirs)
                {
                    if (path.IsChecked)
                        result.Add(dir);
                    else
                        result.Remove(dir);
                }
            }

            return new List<FullyCheckedDirectory>(result);
        }

        static ConfigurationTreeNode FindNode(
            ConfigurationTreeNode root, string path, bool bIgnoreCase)
        {
            if (root == null || string.IsNullOrEmpty(path))
                return null;

            ConfigurationTreeNode current = root;

            foreach (string name in path.Split(new char[] { '/' },
                System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (!current.HasChildren)
                    return null;

                ConfigurationTreeNode next = null;

                foreach (ConfigurationTreeNode child in current.Children)
                {
                    if (string.Compare(name, child.Name, bIgnoreCase) != 0)
                        continue;

                    next = child;
                    break;
                }

                if (next == null)
                    return null;

                current = next;
            }

            return current;
        }

        readonly UpdateProgress mProgress;
    }
}
