/*
 * Caches move destinations, keyed by mount id and item id, for lookup while the merge tree is
 * walked. Build fills the cache in two passes. The first takes local moves, read breadth-first
 * from the workspace's changed tree at nodes with MovedDst status. The second takes Move
 * transformer rules, whose parent item id is read from the workspace tree at the destination's
 * parent directory. AddMoved overwrites, so a rule for the same mount and item replaces a local
 * move recorded earlier.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;

using Codice.CM.Common;
using Codice.CM.Common.Tree;


namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    /// <summary>
    /// A move destination: the CM path the item now has and the item id of its new parent.
    /// </summary>
    public class MovedInfo
    {
        public readonly string CmPath;
        public readonly object ParentItemId;

        public MovedInfo(object parentItemId, string cmPath)
        {
            ParentItemId = parentItemId;
            CmPath = cmPath;
        }
    }

    public class MovedCachedFinder : IMovedFinder
    {
        /// <summary>
        /// Outer key is the mount id; inner key is the item id.
        /// </summary>
        Dictionary<MountPointId, Dictionary<object, MovedInfo>> mMoved =
            new Dictionary<MountPointId, Dictionary<object, MovedInfo>>();

        private MovedCachedFinder()
        {
        }

        /// <summary>
        /// Returns false with mvInfo null when the mount has no moves or the item was not moved.
        /// </summary>
        public bool TryGetMovedInfo(
            MountPointId mountId,
            object itemId,
            out MovedInfo mvInfo)
        {
            mvInfo = null;
            Dictionary<object, MovedInfo> movedInfo;

            if (!mMoved.TryGetValue(mountId, out movedInfo))
                return false;

            return movedInfo.TryGetValue(itemId, out mvInfo);
        }

        /// <summary>
        /// Sums the moves across all mounts. Example: 2 moves in one mount and 3 in another give 5.
        /// </summary>
        public int GetMovedCount()
        {
            int result = 0;

            foreach (Dictionary<object, MovedInfo> movedInfo
                in mMoved.Values)
            {
                result += movedInfo.Count;
            }

            return result;
        }

        public static MovedCachedFinder Build(
            WorkspaceInfo wkInfo,
            TreeChangedNode chgTree,
            IList<ExtendedTransformerRule> rules,
            IWorkspaceWkNodeFinder wkNodeFinder)
        {
            MovedCachedFinder result = new MovedCachedFinder();
            result.FillLocalMoved(chgTree);
            result.FillTransfomerMoveRules(wkInfo, rules, wkNodeFinder);
            return result;
        }

        /// <summary>
        /// A null changed tree leaves the cache without local moves.
        /// </summary>
        void FillLocalMoved(TreeChangedNode chgTree)
        {
            if (chgTree == null)
                return;

            var processingQueue = new Queue<TreeChangedNode>();
            processingQueue.Enqueue(chgTree);

            while (processingQueue.Count > 0)
            {
                TreeChangedNode node = processingQueue.Dequeue();

                if (node.Status == TreeNodeStatus.MovedDst)
                    AddLocalMoved(node);

                if (!node.HasChildren)
                    continue;

                foreach (TreeChangedNode childNode in node.Children)
                    processingQueue.Enqueue(childNode);
            }
        }

        /// <summary>
        /// The move is stored under the mount resolved for the changed node, with the item id of
        /// the node's parent in the changed tree. This requires the node to have a parent.
        /// </summary>
        void AddLocalMoved(TreeChangedNode chgNode)
        {
            MountPointId mountId =
                TreeChangedMountPointResolver.GetMountPointId(chgNode);

            string cmPath = chgNode.GetCmPath();

            AddMoved(mountId, chgNode.ItemId,
                chgNode.Parent.ItemId, cmPath);
        }

        /// <summary>
        /// A null rule list adds nothing, and rules other than Move are skipped.
        /// </summary>
        void FillTransfomerMoveRules(
            WorkspaceInfo wkInfo,
            IList<ExtendedTransformerRule> rules,
            IWorkspaceWkNodeFinder wkNodeFinder)
        {
            if (rules == null)
                return;

            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation != Transformations.Move)
                    continue;

                AddTransfomerMove(wkInfo, rule, wkNodeFinder);
            }
        }

        void AddTransfomerMove(
            WorkspaceInfo wkInfo,
            ExtendedTransformerRule rule,
            IWorkspaceWkNodeFinder wkNodeFinder)
        {
            // The cast holds because only Move rules are passed in here.
            TransformerMoveRule mvRule = (TransformerMoveRule)rule.Rule;

            object parentItemId = GetParentItemId(wkInfo, mvRule, wkNodeFinder);

            AddMoved(rule.MountId, rule.ItemId, parentItemId, mvRule.Destination);
        }

        /// <summary>
        /// Maps the destination's parent directory to a workspace path and returns the item id
        /// loaded there. Example: for destination /src/lib/a.cs, the loaded node at /src/lib is
        /// read. Nothing loaded at that path raises an exception.
        /// </summary>
        long GetParentItemId(
            WorkspaceInfo wkInfo,
            TransformerMoveRule mvRule,
            IWorkspaceWkNodeFinder wkNodeFinder)
        {
            string path = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, WorkspacePath.GetParentDirectory(mvRule.Destination), Path.DirectorySeparatorChar);

            WorkspaceTreeNode parentTree = wkNodeFinder.GetWorkspaceTree(wkInfo, path, false);

            if (parentTree == null)
            {
                throw new System.Exception(string.Format(
                    "The rule '{0}' is not loaded on the give path. The parent path '{1}' is not loaded on the workspace.",
                        mvRule, path));
            }

            return parentTree.RevInfo.ItemId;
        }

        /// <summary>
        /// The inner dictionary is created on first use per mount. A repeated item id overwrites
        /// the earlier entry, so the last write wins.
        /// </summary>
        void AddMoved(MountPointId mountId,
            object itemId,
            object parentItemId,
            string cmPath)
        {
            Dictionary<object, MovedInfo> movedInfo;

            if (!mMoved.TryGetValue(mountId, out movedInfo))
            {
                movedInfo = new Dictionary<object, MovedInfo>();
                mMoved[mountId] = movedInfo;
            }

            movedInfo[itemId] = new MovedInfo(parentItemId, cmPath);
        }
    }
}
