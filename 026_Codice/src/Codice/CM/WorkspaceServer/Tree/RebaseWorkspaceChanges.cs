/*
 * Rebuilds a workspace's tree of pending changes after a rebase, so that the changes already made
 * there sit on top of the new base. Rebase first collapses paired entries in the list of
 * differences. Then, holding the workspace tree's writer lock, it sends each difference by status
 * to a handler. Each handler finds or creates the changed nodes along a path with
 * ProcessTreeForNode, then checks out the parent directories on coBrId. A ChangesNodeCache built
 * from the earlier changes tree lets handlers recover an item's added, copied, replaced or
 * checked-out state by item id. IXlinkResolver supplies the xlink data for xlinked items.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.Tree;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree
{
    using Client = Codice.Client;

    public static class RebaseWorkspaceChanges
    {
        /// <summary>
        /// Clears the changes tree of the cached workspace tree for this workspace; unlike
        /// CleanStructureChanges, no writer lock is taken here.
        /// </summary>
        public static void CleanChanges(WorkspaceInfo wkInfo)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            wkTree.CleanChangesTree();
        }

        /// <summary>
        /// Repoints the xlink at cmPath to the given changeset id and GUID in the cached workspace
        /// tree.
        /// </summary>
        public static void RebaseXlinkChangeset(
            WorkspaceInfo wkInfo,
            string cmPath,
            long newCsetId,
            Guid newChangesetGuid)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            wkTree.EditXlinkChangeset(cmPath, newCsetId, newChangesetGuid);
        }

        /// <summary>
        /// changesTree is only read, through the cache, to recover each item's earlier state;
        /// pathResolver maps each difference's path and item id to a workspace path; coBrId is the
        /// branch that every checkout made here is created on.
        /// </summary>
        public static void Rebase(
            WorkspaceInfo wkInfo,
            Client.Commands.MountPointWithPath mount,
            List<Difference> diffs,
            Client.Commands.Tree.TreeChangedNode changesTree,
            long coBrId,
            RebasePathResolver pathResolver,
            IXlinkResolver xlinkResolver)
        {
            // The cache is indexed once, before any handler runs, so lookups by item id see the
            // tree as it was passed in, whatever the loop adds to the workspace's own changes
            // tree.
            ChangesNodeCache cache = ChangesNodeCache.Build(changesTree);

            // Collapses a move followed by a delete, or by a second move, of the same item into
            // one entry, so the handlers below see each such item once.
            diffs = RemoveDependeciesTmpMovedDifferences(diffs);

            WorkspaceTree workspaceTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            // The lock covers the whole loop and is released in finally, so a handler that throws
            // (ProcessMoved, ProcessTreeForNode) does not leave the tree locked.
            WorkspaceTree.WriterLockInfo wkLockInfo = workspaceTree.AcquireWriterLock();

            try
            {
                foreach (Difference diff in diffs)
                {
                    switch (diff.Status)
                    {
                        case Difference.DiffNodeStatus.Deleted:
                            ProcessDelete(workspaceTree, diff,
                                coBrId, mount.RepSpec, pathResolver, xlinkResolver);
                            break;
                        case Difference.DiffNodeStatus.Added:
                            ProcessAdded(workspaceTree, diff,
                                coBrId, cache, pathResolver, xlinkResolver);
                            break;
                        case Difference.DiffNodeStatus.Moved:
                            ProcessMoved(workspaceTree, (DiffMoved)diff,
                                coBrId, cache, pathResolver, xlinkResolver);
                            break;
                        case Difference.DiffNodeStatus.Changed:
                            // A change that touches only filesystem protection adds no node to the
                            // changes tree.
                            if (diff.OnlyChangedItemFsProtection)
                                break;

                            // The path is resolved once here and shared by both branches, which
                            // both need the node's current workspace path.
                            string path = pathResolver.CalculatePath(
                                diff.Path, diff.ItemId);

                            // ProcessChangedXlink does nothing unless the resolver has the xlink
                            // loaded at that path.
                            if (diff is DiffXlinkChanged)
                                ProcessChangedXlink(workspaceTree, path, coBrId, xlinkResolver);
                            else
                                ProcessChanged(workspaceTree, diff,
                                    path, coBrId, cache, xlinkResolver);
                            break;
                    }
                }
            }
            finally
            {
                workspaceTree.ReleaseWriterLock(ref wkLockInfo);
            }
        }

        /// <summary>
        /// Walks the list from the end, so every pairing joins an earlier move with a delete or
        /// move of the same item id found later in the list. A move followed by a later delete
        /// becomes a DiffChanged at the move's source path, and the delete is dropped. For example,
        /// [0: move /a -&gt; /t/a, 1: delete /t/a] becomes [0: changed /a]. Two moves merge into
        /// one move at the earlier index: the source comes from the earlier move and the
        /// destination from the later one. So [move A -&gt; B, move B -&gt; C] becomes [move A
        /// -&gt; C].
        /// </summary>
        static List<Difference> RemoveDependeciesTmpMovedDifferences(
            List<Difference> diffs)
        {
            Dictionary<long,int> deleteIdToIndex = new Dictionary<long, int>();
            Dictionary<long,int> movedIdToIndex = new Dictionary<long, int>();

            List<Difference> autoAdjustedList = null;

            List<int> indexesToRemove = new List<int>();

            for (int i = diffs.Count-1; i >= 0; i--)
            {
                Difference difference = diffs[i];

                if (difference.Status == Difference.DiffNodeStatus.Deleted)
                {
                    // A delete without revision info cannot be keyed by item id, so it is never
                    // paired.
                    if (difference.RevInfo == null)
                        continue;

                    // If one item id is deleted twice, the lower index overwrites the higher one,
                    // because the loop runs backwards.
                    deleteIdToIndex[difference.RevInfo.ItemId] = i;
                    continue;
                }

                if (difference.Status != Difference.DiffNodeStatus.Moved)
                    continue;

                int existingDeletedItemIndex;

                if (deleteIdToIndex.TryGetValue(
                    difference.RevInfo.ItemId,
                    out existingDeletedItemIndex))
                {
                    // The copy is made lazily, so the caller's list is never modified. Its indexes
                    // stay aligned with diffs because removals are deferred until after the loop.
                    if (autoAdjustedList == null)
                        autoAdjustedList = new List<Difference>(diffs);

                    // The replacement keeps the delete's revision, protection and parent, but the
                    // move's source path, so the item is treated as changed where it used to be.
                    Difference existingDifference = autoAdjustedList[existingDeletedItemIndex];

                    autoAdjustedList[i] = new DiffChanged(
                        existingDifference.RevInfo,
                        existingDifference.ItemFSProtection,
                        ((DiffMoved)difference).SrcPath,
                        existingDifference.ParentItemId,
                        Difference.DiffNodeStatus.Changed);

                    // Forgetting the id lets each delete absorb at most one move; the move at i is
                    // not recorded in movedIdToIndex either.
                    deleteIdToIndex.Remove(
                        difference.RevInfo.ItemId);

                    indexesToRemove.Add(existingDeletedItemIndex);
                    continue;
                }

                int existingMovedItemIndex;

                if (!movedIdToIndex.TryGetValue(
                    difference.RevInfo.ItemId,
                    out existingMovedItemIndex))
                {
                    // The first move seen for an id is the latest one in the list, so it becomes
                    // the destination half of a later merge.
                    movedIdToIndex[difference.RevInfo.ItemId] = i;
                    continue;
                }

                if (autoAdjustedList == null)
                    autoAdjustedList = new List<Difference>(diffs);

                DiffMoved existingDifferenceMoved =
                    (DiffMoved)autoAdjustedList[existingMovedItemIndex];

                // Worked case: index 3 is X -> Y and index 7 is Y -> Z for the same item. At i = 3
                // the entry becomes X -> Z, keeping Z's destination parent and X's source parent,
                // and index 7 is queued for removal.
                autoAdjustedList[i] = new DiffMoved(
                    existingDifferenceMoved.RevInfo,
                    existingDifferenceMoved.ItemFSProtection,
                    ((DiffMoved)difference).SrcPath,
                    ((DiffMoved)difference).SrcParentItemId,
                    existingDifferenceMoved.DstPath,
                    existingDifferenceMoved.DstParentItemId);

                // The merged entry is not recorded again, so each later move merges with at most
                // one earlier move.
                movedIdToIndex.Remove(
                    difference.RevInfo.ItemId);

                indexesToRemove.Add(existingMovedItemIndex);
            }

            // Nothing paired, so the input list is returned as is; autoAdjustedList is only
            // created when an index is queued, so it is null here.
            if (indexesToRemove.Count == 0)
                return autoAdjustedList == null ? diffs : autoAdjustedList;

            // Indexes are queued in no particular order. Sorting them and removing from the
            // highest one down keeps earlier removals from shifting indexes that are still waiting
            // to be removed.
            indexesToRemove.Sort();

            for (int i = indexesToRemove.Count - 1; i >= 0; i--)
                autoAdjustedList.RemoveAt(indexesToRemove[i]);

            return autoAdjustedList;
        }

        /// <summary>
        /// Pairs an xlink with the revision used for its xlinked root node; IXlinkResolver returns
        /// it.
        /// </summary>
        public class XlinkInfo
        {
            public readonly Client.Commands.Xlinks.ClientXlink Xlink;
            public readonly RevisionInfo RootRevision;

            public XlinkInfo(Client.Commands.Xlinks.ClientXlink xlink, RevisionInfo rev)
            {
                Xlink = xlink;
                RootRevision = rev;
            }
        }

        /// <summary>
        /// GetDeletedXlinkInfo is used for deleted xlinks, and its result is dereferenced without a
        /// null check. TryGetLoadedXlinkInfo is used for added, changed and newly built xlinked
        /// nodes, and a false return leaves the node's own revision in place.
        /// </summary>
        public interface IXlinkResolver
        {
            XlinkInfo GetDeletedXlinkInfo(string cmPath, Xlink delXlink, RepositorySpec parentRepSpec);
            bool TryGetLoadedXlinkInfo(string cmPath, out XlinkInfo xlinkInfo);
        }

        /// <summary>
        /// Runs UnsafeCleanChangedStructure from the root "/" while holding the writer lock.
        /// </summary>
        public static void CleanStructureChanges(WorkspaceInfo wkInfo)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            WorkspaceTree.WriterLockInfo wkLockInfo = wkTree.AcquireWriterLock();

            try
            {
                UnsafeCleanChangedStructure.FromCmPath("/", wkTree, TreeRevisionInfoCacheFactory.Get());
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref wkLockInfo);
            }
        }

        /// <summary>
        /// Grafts every top-level child of changesTree under the changed node at mountPath,
        /// creating that node and its ancestors if needed. An empty changesTree returns before the
        /// lock is taken.
        /// </summary>
        public static void PreserveChanges(WorkspaceInfo wkInfo, string mountPath,
            Client.Commands.Tree.TreeChangedNode changesTree, IXlinkResolver xlinkResolver)
        {
            if (!changesTree.HasChildren)
                return;

            WorkspaceTree workspaceTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            WorkspaceTree.WriterLockInfo wkLockInfo = workspaceTree.AcquireWriterLock();

            try
            {
                Client.Commands.Tree.TreeChangedNode changedNode =
                    ProcessTreeForNode(workspaceTree, mountPath, xlinkResolver);

                foreach (Client.Commands.Tree.TreeChangedNode chNode in changesTree.Children)
                    changedNode.AddChildWithoutChecks(chNode);
            }
            finally
            {
                workspaceTree.ReleaseWriterLock(ref wkLockInfo);
            }
        }

        /// <summary>
        /// The parent path is taken from the difference's path and then resolved through the
        /// parent's item id, because the parent may sit somewhere else in the rebased workspace.
        /// The parent's changed node is created before CheckoutParent runs, since CheckoutParent
        /// only walks nodes that already exist.
        /// </summary>
        static void ProcessDelete(
            WorkspaceTree wkTree,
            Difference diff,
            long coBrId,
            CM.Common.RepositorySpec mountRepSpec,
            RebasePathResolver pathResolver,
            IXlinkResolver xlinkResolver)
        {
            string parentPath = MergePathOperations.GetParent(diff.Path);
            parentPath = pathResolver.CalculatePath(parentPath, diff.ParentItemId);

            Client.Commands.Tree.TreeChangedNode changedParent =
                ProcessTreeForNode(wkTree, parentPath, xlinkResolver);

            CheckoutParent(wkTree, parentPath, coBrId);

            string diffName = MergePathOperations.GetName(diff.Path);

            RevisionInfo deletedRevInfo = diff.RevInfo;
            Client.Commands.Xlinks.ClientXlink deletedXlink = null;
            // For a deleted xlink, the node carries the xlink and root revision that the resolver
            // gives, instead of the difference's own revision.
            if (diff is DiffXlinkChanged)
            {
                DiffXlinkChanged xlinkChd = (DiffXlinkChanged)diff;
                XlinkInfo xlinkInfo = xlinkResolver.GetDeletedXlinkInfo(
                    MergePathOperations.CombineCmPath(parentPath, diffName),
                    xlinkChd.Xlink,
                    mountRepSpec);

                deletedXlink = xlinkInfo.Xlink;
                deletedRevInfo = xlinkInfo.RootRevision;
            }

            Client.Commands.Tree.TreeChangedNode deletedChild = null;
            // A deleted node with the same item id may already exist under the parent, for example
            // one added by PlugMissingMoveSourceParent. It is updated in place so that no
            // duplicate is added.
            if (TryGetDeletedChild(diff.ItemId, changedParent, out deletedChild))
            {
                deletedChild.UpdateRevisionInfo(deletedRevInfo);
                deletedChild.Xlink = deletedXlink;
                deletedChild.Name = diffName;
                return;
            }

            deletedChild = new Client.Commands.Tree.TreeChangedNode(
                diffName, deletedRevInfo, TreeNodeStatus.Deleted);
            deletedChild.Xlink = deletedXlink;
            changedParent.AddChild(deletedChild);
        }

        /// <summary>
        /// Status depends on the cache. An item whose cached node was Added stays Added. Anything
        /// else, including an item missing from the cache, becomes Copied and takes diff.RevInfo. A
        /// cached Added node also gives its own revision, unless the node is xlinked and the
        /// resolver has that xlink loaded.
        /// </summary>
        static void ProcessAdded(
            WorkspaceTree wkTree,
            Difference diff,
            long coBrId,
            ChangesNodeCache changesCache,
            RebasePathResolver pathResolver,
            IXlinkResolver xlinkResolver)
        {
            string path = pathResolver.CalculatePath(diff.Path, diff.ItemId);

            Client.Commands.Tree.TreeChangedNode chNode =
                ProcessTreeForNode(wkTree, path, xlinkResolver);
            chNode.CheckedOut = changesCache.IsCheckedOut(diff.ItemId);

            string parentPath = MergePathOperations.GetParent(path);
            // The parent is taken from the resolved path, and ProcessTreeForNode above has already
            // created its changed node, which CheckoutParent requires.
            CheckoutParent(wkTree, parentPath, coBrId);

            Client.Commands.Tree.TreeChangedNode cachedNode =
                changesCache.GetNodeFromCache(diff.ItemId);

            chNode.Status = cachedNode != null && cachedNode.Added
                ? TreeNodeStatus.Added :
                TreeNodeStatus.Copied;

            XlinkInfo xlinkInfo;
            if (chNode.Xlinked && xlinkResolver.TryGetLoadedXlinkInfo(path, out xlinkInfo))
            {
                chNode.UpdateRevisionInfo(xlinkInfo.RootRevision);
                chNode.Xlink = xlinkInfo.Xlink;
                return;
            }

            RevisionInfo revInfo = cachedNode != null ? cachedNode.RevInfo : diff.RevInfo;
            chNode.UpdateRevisionInfo(revInfo);
        }

        /// <summary>
        /// The node is rebased onto diff.Base, and a moved node's source half is updated as well. A
        /// cached SimpleCopied node is also checked out in the workspace at diff.Base. A cached
        /// Replaced node takes the cached revision, turns Copied if it was Normal, and records
        /// diff.Base as the revision it replaces. Any other case keeps diff.Base.
        /// </summary>
        static void ProcessChanged(
            WorkspaceTree wkTree,
            Difference diff,
            string path,
            long coBrId,
            ChangesNodeCache cache,
            IXlinkResolver xlinkResolver)
        {
            Client.Commands.Tree.TreeChangedNode chNode = ProcessTreeForNode(wkTree, path, xlinkResolver);

            // This branch is not reached from Rebase, which sends DiffXlinkChanged to
            // ProcessChangedXlink.
            if (diff is DiffXlinkChanged)
            {
                chNode.CheckedOut = true;
                CheckoutWorkpaceRevision(wkTree, path, coBrId);
                return;
            }

            chNode.CheckedOut = cache.IsCheckedOut(diff.ItemId);

            chNode.UpdateRevisionInfo(diff.Base);
            // A moved node has a source half that carries its own revision, and it is kept in step
            // with the destination half.
            Client.Commands.Tree.TreeMovedNode movedNode = chNode as Client.Commands.Tree.TreeMovedNode;

            if (movedNode != null)
                movedNode.GetSource().UpdateRevisionInfo(diff.Base);

            Client.Commands.Tree.TreeChangedNode cachedNode = cache.GetNodeFromCache(diff.ItemId);

            if (cachedNode == null)
                return;

            if (cachedNode.SimpleCopied)
            {
                chNode.UpdateRevisionInfo(diff.Base);
                chNode.CheckedOut = true;
                UpdateWorkspaceRevisionAsCheckedOut(wkTree, path, diff.Base, coBrId);
                return;
            }

            if (!cachedNode.Replaced)
                return;

            // Only a Normal node is turned into Copied; a node that already has another status
            // keeps it.
            if (chNode.Normal)
                chNode.Status = TreeNodeStatus.Copied;

            chNode.UpdateRevisionInfo(cachedNode.RevInfo);

            chNode.SetAsReplaced(diff.Base);
        }

        /// <summary>
        /// Marks a loaded xlink as checked out in both trees; the workspace checkout is skipped if
        /// its revision is already checked out.
        /// </summary>
        static void ProcessChangedXlink(
            WorkspaceTree wkTree,
            string path,
            long coBrId,
            IXlinkResolver xlinkResolver)
        {
            XlinkInfo xlinkInfo;
            if (!xlinkResolver.TryGetLoadedXlinkInfo(path, out xlinkInfo))
                return;

            Client.Commands.Tree.TreeChangedNode chNode = ProcessTreeForNode(wkTree, path, xlinkResolver);

            chNode.CheckedOut = true;
            CheckoutWorkpaceRevision(wkTree, path, coBrId);
        }

        /// <summary>
        /// The changed node at the destination is swapped for a moved pair: the destination half
        /// goes under the destination parent and the source half under the source parent. If the
        /// source parent no longer resolves, a chain of deleted ancestors is rebuilt to hold it,
        /// and if that also fails the rebase throws. Only a resolved source parent is checked out.
        /// </summary>
        static void ProcessMoved(
            WorkspaceTree wkTree,
            DiffMoved diff,
            long coBrId,
            ChangesNodeCache changesCache,
            RebasePathResolver pathResolver,
            IXlinkResolver xlinkResolver)
        {
            string path = pathResolver.CalculatePath(diff.Path, diff.ItemId);
            Client.Commands.Tree.TreeChangedNode chNode = ProcessTreeForNode(wkTree, path, xlinkResolver);

            Client.Commands.Tree.TreeMovedNode srcNode;
            Client.Commands.Tree.TreeMovedNode dstNode;

            TreeMovedNodeConverter.CreateMovedNodesFromChangedNode(
                chNode, out srcNode, out dstNode);

            string dstParent = MergePathOperations.GetParent(path);
            // ProcessTreeForNode on the full path has already created this parent, so this call
            // only fetches it.
            Client.Commands.Tree.TreeChangedNode changedDestParent = ProcessTreeForNode(wkTree, dstParent, xlinkResolver);

            changedDestParent.RemoveChild(chNode);
            changedDestParent.AddChild(dstNode);

            string srcParentPath = MergePathOperations.GetParent(diff.SrcPath);

            string srcParent = pathResolver.CalculatePath(
                srcParentPath, diff.SrcParentItemId);

            Client.Commands.Tree.TreeChangedNode changedSrcParent = srcParent != null ?
                ProcessTreeForNode(wkTree, srcParent, xlinkResolver) :
                PlugMissingMoveSourceParent(
                    wkTree, srcParentPath, diff.SrcParentItemId,
                    changesCache, pathResolver, xlinkResolver);

            if (changedSrcParent == null)
                throw new Exception(
                    string.Format("The move operation ({0} -> {1}) cannot be rebased.",
                    diff.SrcPath, diff.DstPath));

            srcNode.Name = WorkspacePath.GetItemName(diff.SrcPath);
            changedSrcParent.AddChild(srcNode);

            if (srcParent != null)
                CheckoutParent(wkTree, srcParent, coBrId);

            CheckoutParent(wkTree, dstParent, coBrId);
        }

        /// <summary>
        /// Climbs from the missing source parent through the cache's deleted nodes until the
        /// resolver maps an ancestor's path, pushing each missing level. Then it pops them back
        /// down from that ancestor, reusing or creating deleted nodes, and returns the deepest one.
        /// Example: "/a/b" with b deleted and /a resolvable pushes "b", stops at "/a", and returns
        /// a new deleted "b" under /a. Returns null if an ancestor is missing from the deleted
        /// cache or has no parent.
        /// </summary>
        static Client.Commands.Tree.TreeChangedNode PlugMissingMoveSourceParent(
            WorkspaceTree wkTree,
            string srcParentPath,
            object srcParentId,
            ChangesNodeCache changesCache,
            RebasePathResolver pathResolver,
            IXlinkResolver xlinkResolver)
        {
            Stack<MissingParent> missingNodesStack = new Stack<MissingParent>();

            string cmPath;
            Client.Commands.Tree.TreeChangedNode srcParentChNode;
            do
            {
                srcParentChNode = changesCache.GetDeletedNodeFromCache(srcParentId);

                if (srcParentChNode == null || srcParentChNode.Parent == null)
                    return null;

                missingNodesStack.Push(
                    new MissingParent(
                        MergePathOperations.GetName(srcParentPath),
                        srcParentChNode.RevInfo));

                // Each step moves both the id and the path up one level, so the path handed to the
                // resolver keeps matching the id.
                srcParentId = srcParentChNode.Parent.ItemId;
                srcParentPath = MergePathOperations.GetParent(srcParentPath);

                cmPath = pathResolver.CalculatePath(
                    srcParentPath, srcParentId);
            }
            while (cmPath == null);

            Client.Commands.Tree.TreeChangedNode changedNode = ProcessTreeForNode(
                wkTree, cmPath, xlinkResolver);

            while (missingNodesStack.Count > 0)
            {
                MissingParent missingParent = missingNodesStack.Pop();

                Client.Commands.Tree.TreeChangedNode deletedChild = null;
                // A deleted child with the same item id is reused, so repeated moves out of the
                // same deleted directory share one chain.
                if (!TryGetDeletedChild(missingParent.Revision.ItemId, changedNode, out deletedChild))
                {
                    deletedChild = new Client.Commands.Tree.TreeChangedNode(
                        missingParent.Name,
                        missingParent.Revision,
                        TreeNodeStatus.Deleted);

                    changedNode.AddChild(deletedChild);
                }

                changedNode = deletedChild;
            }

            return changedNode;
        }

        /// <summary>
        /// Walks the changes tree and the workspace tree side by side, one path segment at a time,
        /// and adds changed nodes built from workspace nodes wherever the changes tree lacks one.
        /// Splitting "/a/b" gives ["", "a", "b"], so the loop starts at 1. An intermediate segment
        /// found in neither tree throws. The last segment may be absent from the workspace only if
        /// a changed node for it already exists.
        /// </summary>
        static Client.Commands.Tree.TreeChangedNode ProcessTreeForNode(
            WorkspaceTree wkTree, string cmpath, IXlinkResolver xlinkResolver)
        {
            Client.Commands.Tree.TreeChangedNode changedNode = wkTree.UnsafeGetInternalChangesTree(true);

            // The root path returns the root of the changes tree itself.
            if (cmpath == "/")
                return changedNode;

            Client.Commands.WkTree.WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalRootNode();
            string[] dirs = cmpath.Split('/');

            for (int i = 1; i < dirs.Length; i++ )
            {
                string dir = dirs[i];
                Client.Commands.Tree.TreeChangedNode chChildNode =
                    changedNode.GetChildByName(dir) as Client.Commands.Tree.TreeChangedNode;

                Client.Commands.WkTree.WorkspaceTreeNode wkChildNode =
                    Checkin.ChildByNameFinder.FindChildByName(dir, wkNode);

                if (wkChildNode == null && i < dirs.Length-1 && chChildNode == null)
                    throw new Exception(
                        string.Format("Can't find item {0} in tree",cmpath));

                if (chChildNode == null)
                {
                    CmAssert.AssertIsNotNull(wkChildNode);
                    chChildNode = BuildChangedTreeNode(wkChildNode, changedNode, xlinkResolver);
                }

                changedNode = chChildNode;
                wkNode = wkChildNode;
            }

            return changedNode;
        }

        /// <summary>
        /// The new node is attached to its parent before its cm path is read for the xlink lookup.
        /// An unresolved xlink keeps the revision copied from the workspace node.
        /// </summary>
        static Client.Commands.Tree.TreeChangedNode BuildChangedTreeNode(
            Client.Commands.WkTree.WorkspaceTreeNode wkNode,
            Client.Commands.Tree.TreeChangedNode parentChgNode,
            IXlinkResolver xlinkResolver)
        {
            Client.Commands.Tree.TreeChangedNode chNode = ChangedNodeBuilder.BuildFromWorkspaceTreeNode(wkNode);
            parentChgNode.AddChild(chNode);

            if (!chNode.Xlinked)
                return chNode;

            XlinkInfo xlinkInfo;
            if (!xlinkResolver.TryGetLoadedXlinkInfo(chNode.GetCmPath(), out xlinkInfo))
                return chNode;

            chNode.Xlink = xlinkInfo.Xlink;
            chNode.UpdateRevisionInfo(xlinkInfo.RootRevision);
            return chNode;
        }

        /// <summary>
        /// Walks both trees by non-empty segments without creating anything, so the changed nodes
        /// along parentCmPath must already exist; every caller runs ProcessTreeForNode on the path
        /// first. "/" resolves to the roots. A node already marked checked out is left alone.
        /// Otherwise the changed node is marked, and the workspace node gets a checkout of its
        /// current revision on coBrId.
        /// </summary>
        static void CheckoutParent(WorkspaceTree wkTree, string parentCmPath, long coBrId)
        {
            Client.Commands.Tree.TreeChangedNode changedNode = wkTree.UnsafeGetInternalChangesTree(true);
            Client.Commands.WkTree.WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalRootNode();

            string[] dirs = parentCmPath.Split(
                new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < dirs.Length; i++)
            {
                string dir = dirs[i];

                Client.Commands.Tree.TreeChangedNode chChildNode =
                    changedNode.GetChildByName(dir) as Client.Commands.Tree.TreeChangedNode;

                Client.Commands.WkTree.WorkspaceTreeNode wkChildNode =
                    Checkin.ChildByNameFinder.FindChildByName(dir, wkNode);

                changedNode = chChildNode;
                wkNode = wkChildNode;
            }

            if (changedNode.CheckedOut)
                return;

            changedNode.CheckedOut = true;
            DoCheckout(wkNode, wkNode.RevInfo, coBrId);
        }

        /// <summary>
        /// Checks out the workspace node at cmPath from newRevInfo rather than from its current
        /// revision; the caller marks the changed node itself.
        /// </summary>
        static void UpdateWorkspaceRevisionAsCheckedOut(
            WorkspaceTree wkTree,
            string cmPath,
            RevisionInfo newRevInfo,
            long coBrId)
        {
            Client.Commands.WkTree.WorkspaceTreeNode wkNode =
                GetWorkspaceNode(wkTree, cmPath);

            DoCheckout(wkNode, newRevInfo, coBrId);
        }

        static void CheckoutWorkpaceRevision(
            WorkspaceTree wkTree,
            string cmPath,
            long coBrId)
        {
            Client.Commands.WkTree.WorkspaceTreeNode wkNode =
                GetWorkspaceNode(wkTree, cmPath);

            if (wkNode.RevInfo.CheckedOut)
                return;

            DoCheckout(wkNode, wkNode.RevInfo, coBrId);
        }

        /// <summary>
        /// Descends the workspace tree by non-empty path segments; "/" returns the root node.
        /// </summary>
        static Client.Commands.WkTree.WorkspaceTreeNode GetWorkspaceNode(
            WorkspaceTree wkTree, string cmPath)
        {
            Client.Commands.WkTree.WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalRootNode();

            string[] dirs = cmPath.Split(
                new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < dirs.Length; i++)
            {
                string dir = dirs[i];

                Client.Commands.WkTree.WorkspaceTreeNode wkChildNode =
                    Checkin.ChildByNameFinder.FindChildByName(dir, wkNode);

                wkNode = wkChildNode;
            }

            return wkNode;
        }

        /// <summary>
        /// Replaces the workspace node's revision info with the checkout revision that
        /// TreeOperations derives from revInfo and the branch.
        /// </summary>
        static void DoCheckout(
            Client.Commands.WkTree.WorkspaceTreeNode wkNode,
            RevisionInfo revInfo,
            long coBrId)
        {
            Client.Commands.WkTree.WorkspaceTreeNode.Update.UpdateRevisionInfo(
                wkNode, TreeOperations.CheckoutRevision(revInfo, coBrId));
        }

        /// <summary>
        /// Looks only at direct children that are Deleted. A live child with the same item id is
        /// ignored. Ids are compared with Equals because they are typed as object.
        /// </summary>
        static bool TryGetDeletedChild(
            object itemId,
            Client.Commands.Tree.TreeChangedNode node,
            out Client.Commands.Tree.TreeChangedNode delChild)
        {
            if (!node.HasChildren)
            {
                delChild = null;
                return false;
            }

            foreach (Client.Commands.Tree.TreeChangedNode child in node.Children)
            {
                if (!child.Deleted)
                    continue;

                if (!itemId.Equals(child.ItemId))
                    continue;

                delChild = child;
                return true;
            }

            delChild = null;
            return false;
        }

        /// <summary>
        /// Two item-id indexes over one changes tree: one for deleted nodes and one for all other
        /// nodes. Moved-source nodes go in neither, so a moved item is found only through its
        /// destination node. GetNodeFromCache prefers the live entry over the deleted one.
        /// </summary>
        class ChangesNodeCache
        {
            ChangesNodeCache(
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> nodesCache,
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> delNodesCache)
            {
                mNodesCache = nodesCache;
                mDelNodesCache = delNodesCache;
            }

            internal static ChangesNodeCache Build(
                Client.Commands.Tree.TreeChangedNode changedTree)
            {
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> nodesCache =
                    new Dictionary<object, Client.Commands.Tree.TreeChangedNode>();

                Dictionary<object, Client.Commands.Tree.TreeChangedNode> delNodesCache =
                    new Dictionary<object, Client.Commands.Tree.TreeChangedNode>();

                InitializeCaches(changedTree, nodesCache, delNodesCache);
                return new ChangesNodeCache(nodesCache, delNodesCache);
            }

            internal bool IsCheckedOut(object itemId)
            {
                Client.Commands.Tree.TreeChangedNode node = GetNodeFromCache(itemId);
                return node != null && node.CheckedOut;
            }

            internal Client.Commands.Tree.TreeChangedNode GetNodeFromCache(object itemId)
            {
                Client.Commands.Tree.TreeChangedNode node;

                if (mNodesCache.TryGetValue(itemId, out node))
                    return node;

                if (mDelNodesCache.TryGetValue(itemId, out node))
                    return node;

                return null;
            }

            internal Client.Commands.Tree.TreeChangedNode GetDeletedNodeFromCache(object itemId)
            {
                Client.Commands.Tree.TreeChangedNode node;

                if (mDelNodesCache.TryGetValue(itemId, out node))
                    return node;

                return null;
            }

            /// <summary>
            /// Iterative depth-first walk with an explicit stack. The root is cached too, a null
            /// tree leaves both maps empty, and when item ids repeat the node visited last wins.
            /// </summary>
            static void InitializeCaches(
                Client.Commands.Tree.TreeChangedNode changedNode,
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> nodesCache,
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> delNodesCache)
            {
                if (changedNode == null)
                    return;

                CacheNode(changedNode, nodesCache, delNodesCache);

                if (!changedNode.HasChildren)
                    return;

                Stack<Client.Commands.Tree.TreeChangedNode> stack = new Stack<Client.Commands.Tree.TreeChangedNode>();
                stack.Push(changedNode);

                while (stack.Count > 0)
                {
                    changedNode = stack.Pop();

                    foreach (Client.Commands.Tree.TreeChangedNode child in changedNode.Children)
                    {
                        CacheNode(child, nodesCache, delNodesCache);

                        if (!child.HasChildren)
                            continue;

                        stack.Push(child);
                    }
                }
            }

            static void CacheNode(
                Client.Commands.Tree.TreeChangedNode changedNode,
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> nodesCache,
                Dictionary<object, Client.Commands.Tree.TreeChangedNode> delNodesCache)
            {
                if (changedNode.MovedSrc)
                    return;

                if (changedNode.Deleted)
                {
                    delNodesCache[changedNode.ItemId] = changedNode;
                    return;
                }

                nodesCache[changedNode.ItemId] = changedNode;
            }

            readonly Dictionary<object, Client.Commands.Tree.TreeChangedNode> mNodesCache;
            readonly Dictionary<object, Client.Commands.Tree.TreeChangedNode> mDelNodesCache;
        }

        /// <summary>
        /// Name and revision of a deleted ancestor that is still waiting to be recreated under its
        /// resolved ancestor.
        /// </summary>
        struct MissingParent
        {
            internal readonly string Name;
            internal readonly RevisionInfo Revision;

            internal MissingParent(string name, RevisionInfo rev)
            {
                Name = name;
                Revision = rev;
            }
        }
    }
}
