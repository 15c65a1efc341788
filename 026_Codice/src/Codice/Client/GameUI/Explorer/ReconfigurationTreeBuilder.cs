/*
 * Builds a pruned copy of a configuration tree and, in the same pass, updates a set of fully
 * checked directories. The copy keeps nodes whose check state differs from their load state, plus
 * the ancestors needed to reach them. The static entry point copies the caller's list into a
 * dictionary keyed by FullyCheckedDirectoryComparer, then one recursive walk clones the relevant
 * nodes and adds or removes directories in that dictionary. Each recursive call reports through an
 * out flag whether its subtree breaks the fully checked condition, and a parent ORs the flags of
 * all its children. The dictionary's keys become the returned list.
 */
using System.Collections.Generic;

using Codice.LogWrapper;

using Codice.Client.Common.GameUI;

namespace Codice.Client.GameUI.Explorer
{
    public class ReconfigurationTreeBuilder
    {
        /// <summary>
        /// Holds the pruned tree, which is null when the root and all its descendants are
        /// unchanged, and the updated fully checked directory list.
        /// </summary>
        public class Result
        {
            public ConfigurationTreeNode Tree;
            public List<FullyCheckedDirectory> FullyCheckedDirectories;
        }

        /// <summary>
        /// The caller's list is only read. The returned list is built from the dictionary keys, so
        /// its order follows the dictionary rather than the input.
        /// </summary>
        public static Result FilterReconfigurationTree(
            ConfigurationTreeNode node,
            List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache =
                new Dictionary<FullyCheckedDirectory, object>(new FullyCheckedDirectoryComparer());

            // The indexer is used instead of Add, so two entries that the comparer treats as equal
            // collapse into one instead of throwing.
            foreach (FullyCheckedDirectory fullyCheckedDir in fullyCheckedDirs)
                fullyCheckedDirsCache[fullyCheckedDir] = null;

            ReconfigurationTreeBuilder builder = new ReconfigurationTreeBuilder();

            return new Result()
            {
                Tree = builder.FilterReconfigurationTree(node, fullyCheckedDirsCache),
                FullyCheckedDirectories = new List<FullyCheckedDirectory>(fullyCheckedDirsCache.Keys)
            };
        }

        /// <summary>
        /// Instances exist only inside the static entry point, each with its own reusable lookup
        /// key in mFullyCheckedDirInstanceToReuse.
        /// </summary>
        ReconfigurationTreeBuilder()
        {
        }

        ConfigurationTreeNode FilterReconfigurationTree(
            ConfigurationTreeNode node,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache)
        {
            // The root has no parent to pass its flag to, so the flag is discarded.
            bool dummy;
            return WalkAndCloneRelevantNodes(node, fullyCheckedDirsCache, out dummy);
        }

        ConfigurationTreeNode WalkAndCloneRelevantNodes(
            ConfigurationTreeNode node,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache,
            out bool bBreaksFullyCheckedContition)
        {
            // Dirty means the user changed the node: its checked state no longer matches its
            // loaded state.
            bool bIsDirty = node.IsLoaded != node.IsChecked;

            if (!node.HasChildren)
            {
                // A leaf breaks the condition only when it exists on the server and is unchecked.
                // For example, IsLoadedOnServer true with IsChecked false gives true, and any leaf
                // not on the server gives false. The flag is set before the early return, so
                // unchanged leaves still report to their parent.
                bBreaksFullyCheckedContition = !node.IsLoadedOnServer ? false : !node.IsChecked;

                // If the node has not been modified and has no children, do not
                // include it in the re-configured tree
                if (!bIsDirty)
                    return null;

                if (node.IsDirectory)
                {
                    if (bBreaksFullyCheckedContition)
                        TryRemoveFullyCheckedDirectory(node, fullyCheckedDirsCache);
                    else
                        TryAddFullyCheckedDirectory(node, fullyCheckedDirsCache);
                }

                return CloneNode(node);
            }

            // Starts false and is ORed with every child's flag, so a single breaking child marks
            // the whole parent.
            bool bChildHasBreaksFullyCheckedContition = false;

            List<ConfigurationTreeNode> childrenCheckedOrChanged = new List<ConfigurationTreeNode>();

            foreach (ConfigurationTreeNode child in node.Children)
            {
                ConfigurationTreeNode changedChild = WalkAndCloneRelevantNodes(
                    child, fullyCheckedDirsCache, out bool bChildBreaksFullyCheckedContition);

                if (changedChild != null)
                    childrenCheckedOrChanged.Add(changedChild);

                bChildHasBreaksFullyCheckedContition =
                    bChildHasBreaksFullyCheckedContition | bChildBreaksFullyCheckedContition;
            }

            // If the node has not been modified and has no children that have also
            // been included in the re-configured tree, do not include it either
            if (!bIsDirty && childrenCheckedOrChanged.Count == 0)
            {
                // An unchanged node with no changed descendants ignores its children's flags. It
                // reports breaking unless it is already in the set, or when it has no Mount or
                // RevInfo, and the set is not modified.
                bBreaksFullyCheckedContition = !IsFullyCheckedDirectory(node, fullyCheckedDirsCache);
                return null;
            }

            // Example: a node on the server that is checked, with one child flag true, gives true
            // and is removed from the set. The same node with all child flags false gives false
            // and is added. A node not on the server always gives false.
            bBreaksFullyCheckedContition = node.IsLoadedOnServer ?
                (node.IsChecked ? bChildHasBreaksFullyCheckedContition : true) : false;

            if (bBreaksFullyCheckedContition)
                TryRemoveFullyCheckedDirectory(node, fullyCheckedDirsCache);
            else
                TryAddFullyCheckedDirectory(node, fullyCheckedDirsCache);

            // The children in the list are already clones, so the returned subtree shares no nodes
            // with the source.
            ConfigurationTreeNode cloned = CloneNode(node);
            foreach (ConfigurationTreeNode child in childrenCheckedOrChanged)
                cloned.AddChild(child);

            return cloned;
        }

        /// <summary>
        /// Copies the node's data without its children, passing the source's IsLoaded to the
        /// constructor. It then toggles the clone once when the source's check state differs from
        /// its load state.
        /// </summary>
        ConfigurationTreeNode CloneNode(ConfigurationTreeNode node)
        {
            // The cloned node has always to be loaded, otherwise the workspace shrinks and
            // the main screen does not know the elements to be processed by the update
            ConfigurationTreeNode clone = new ConfigurationTreeNode(
                node.Name,
                node.RevInfo,
                node.Mount,
                node.LocalInfo,
                node.Xlink,
                node.ItemFsProtection,
                node.IsLoaded);

            if (node.IsLoaded != node.IsChecked)
                clone.ToggleCheck();

            return clone;
        }

        void TryAddFullyCheckedDirectory(
            ConfigurationTreeNode dirNode,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache)
        {
            // Without a mount or revision info no key can be built, so such nodes are skipped
            // silently.
            if (dirNode.Mount == null || dirNode.RevInfo == null)
                return;

            // Dictionary.Add throws on a duplicate key, so presence is checked first.
            if (IsFullyCheckedDirectoryInCache(dirNode, fullyCheckedDirsCache))
                return;

            // A fresh instance is required because the shared lookup key is overwritten on every
            // lookup and would corrupt a stored key.
            FullyCheckedDirectory fullyCheckedDir = new FullyCheckedDirectory();

            fullyCheckedDir.MountId = dirNode.Mount.Id;
            fullyCheckedDir.ItemId = dirNode.RevInfo.ItemId;

            fullyCheckedDirsCache.Add(fullyCheckedDir, null);

            mLog.InfoFormat("Directory '{0}' was added as fully configured ({1}@{2})",
                dirNode.Name, dirNode.RevInfo.ItemId, dirNode.Mount.Id);
        }

        void TryRemoveFullyCheckedDirectory(
            ConfigurationTreeNode dirNode,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache)
        {
            // Same guard as when adding, because the lookup below dereferences both.
            if (dirNode.Mount == null || dirNode.RevInfo == null)
                return;

            // Nothing is removed or logged when the directory is absent.
            if (!IsFullyCheckedDirectoryInCache(dirNode, fullyCheckedDirsCache))
                return;

            RemoveFullyCheckedDir(dirNode, fullyCheckedDirsCache);

            mLog.InfoFormat("Directory '{0}' was removed as fully configured ({1}@{2})",
                dirNode.Name, dirNode.RevInfo.ItemId, dirNode.Mount.Id);
        }

        bool IsFullyCheckedDirectory(
            ConfigurationTreeNode dirNode,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache)
        {
            // Needed because IsFullyCheckedDirectoryInCache dereferences RevInfo and Mount without
            // checking them.
            if (dirNode.Mount == null || dirNode.RevInfo == null)
                return false;

            return IsFullyCheckedDirectoryInCache(dirNode, fullyCheckedDirsCache);
        }

        bool IsFullyCheckedDirectoryInCache(
            ConfigurationTreeNode dirNode,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache)
        {
            // Precondition: RevInfo and Mount are non-null. One key object is refilled for each
            // lookup instead of allocating a new one.
            mFullyCheckedDirInstanceToReuse.ItemId = dirNode.RevInfo.ItemId;
            mFullyCheckedDirInstanceToReuse.MountId = dirNode.Mount.Id;

            return fullyCheckedDirsCache.ContainsKey(mFullyCheckedDirInstanceToReuse);
        }

        void RemoveFullyCheckedDir(
            ConfigurationTreeNode dirNode,
            Dictionary<FullyCheckedDirectory, object> fullyCheckedDirsCache)
        {
            // Reuses the same key object; the precondition on RevInfo and Mount is the same as for
            // the lookup above.
            mFullyCheckedDirInstanceToReuse.ItemId = dirNode.RevInfo.ItemId;
            mFullyCheckedDirInstanceToReuse.MountId = dirNode.Mount.Id;

            fullyCheckedDirsCache.Remove(mFullyCheckedDirInstanceToReuse);
        }

        /// <summary>
        /// Scratch key, overwritten on each lookup or removal; it must never be added to the
        /// dictionary.
        /// </summary>
        FullyCheckedDirectory mFullyCheckedDirInstanceToReuse =
            new FullyCheckedDirectory();

        static readonly ILog mLog = LogManager.GetLogger("gluon");
    }
}
