/*
 * Restores, while a merge is being applied, an item or tree that had been deleted, by re-creating
 * it in the workspace from a revision tree. UndoDelete is the entry point: an xlink difference
 * goes to RestoreXlink, and any other difference goes to DoRestoreTree. DoRestoreTree fetches the
 * tree and walks it into a RestoredInfo, which collects the revisions to copy, the xlinks to
 * re-add and the directories to check out, skipping items whose item id or xlink GUID is already
 * loaded elsewhere. It then applies the copies, then the xlinks, then the checkouts. For a
 * writable xlink with a pending conflict, RestoreXlink recurses into DoRestoreTree under the
 * xlinked repository's mount, switching the storer's current merge link for the duration and
 * putting it back in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal static class RestoreTree
    {
        /// <summary>
        /// Reverses a merge deletion at wkPath. For an xlink, the deleted xlink is converted to a
        /// client xlink against the source repository and restored without needing a RevInfo. For
        /// any other item, the deleted revision becomes the tree root and is restored itself, which
        /// is why bSkipRoot is false.
        /// </summary>
        internal static void UndoDelete(
            WorkspaceInfo wkInfo,
            string wkPath,
            Difference delete,
            MergeSource mergeSource,
            MountPointWithPath mount,
            StoreMergedChanges changesStorer,
            WritableXlinkConflictsFinder writableConflictsFinder,
            MergeWorkspaceOperations wkOps,
            IWorkspaceTreeHandler treeHandler,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage notifyMergeMessage,
            ApplyMerge.Timers timers,
            UpdateProgress updateProgress)
        {
            // The xlink branch returns early, so the RevInfo assertion below applies only to
            // regular items.
            if (delete is DiffXlinkChanged)
            {
                RestoreXlink(
                    wkInfo, wkPath,
                    XlinkResolver.Get().ConvertXlinkToClientXlink(
                        ((DiffXlinkChanged)delete).Xlink,
                        mergeSource.repInfo),
                    ((DiffXlinkChanged)delete).ItemFSProtection,
                    changesStorer, writableConflictsFinder,
                    wkOps, treeHandler, progressNotifier,
                    notifyMergeMessage, timers, updateProgress);

                mLog.InfoFormat("Restore xlink '{0}' ({1})",
                    delete.Path, delete.ItemId);
                return;
            }

            // DoRestoreTree reads Id, ItemId and Changeset from this revision to fetch the tree,
            // so it must be present.
            CmAssert.AssertIsNotNull(delete.RevInfo);

            DoRestoreTree(wkInfo, mount, wkPath, mergeSource,
                delete.ItemFSProtection, delete.RevInfo,
                false, progressNotifier, wkOps, changesStorer,
                writableConflictsFinder, notifyMergeMessage,
                timers, treeHandler, updateProgress);

            mLog.InfoFormat("Restore tree '{0}' ({1})",
                delete.Path, delete.ItemId);
        }

        /// <summary>
        /// Adds the xlink entry first. The xlinked content is restored only when the xlink is
        /// writable and writableConflictsFinder reports a conflict for it. That restore runs in the
        /// xlinked repository's own mount and merge context.
        /// </summary>
        static void RestoreXlink(
            WorkspaceInfo wkInfo,
            string wkPath,
            Codice.Client.Commands.Xlinks.ClientXlink xlink,
            int fsProtection,
            StoreMergedChanges mergeChangesStorer,
            WritableXlinkConflictsFinder writableConflictsFinder,
            MergeWorkspaceOperations wkOps,
            IWorkspaceTreeHandler treeHandler,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            ApplyMerge.Timers timers,
            UpdateProgress updateProgress)
        {
            CopyOperationsApplier.ProcessAddedXlink(
                wkPath, xlink, fsProtection, wkOps, mergeChangesStorer);

            // For a read-only xlink, restoring the entry alone is enough.
            if (!xlink.Writable)
                return;

            ClientWritableXlinkConflict xlinkOowConflict;
            if (!writableConflictsFinder.TryGetWritableXlinkConflict(
                    xlink, out xlinkOowConflict))
                return;

            // These are saved so the finally block can restore them. Without that, later changes
            // in the parent repository would be stored against the xlink's mount and merge link.
            MountPointWithPath currentMount = mergeChangesStorer.CurrentMount;
            PendingMergeLink currentMerge = mergeChangesStorer.CurrentMerge;

            try
            {
                // The mount id is derived from the xlink GUID and the parent mount id. The path is
                // converted to its CM form relative to the workspace client path.
                MountPointWithPath xlinksMountPWP =
                    new MountPointWithPath(
                        MountPointId.BuildForXlink(
                            xlink.GUID, currentMount.Id),
                        xlink.RepSpec,
                        WorkspacePath.ClientToCM(wkPath, wkInfo.ClientPath));

                // This finder is scoped to the xlink's own merge result, so xlinks nested inside
                // are checked against that repository's conflicts rather than the parent's.
                WritableXlinkConflictsFinder xlinkWritableConflictsFinder =
                    new WritableXlinkConflictsFinder(xlinkOowConflict.XlinkMergeResult);

                WorkspaceTreeNode xlinkWkTreeNode =
                    treeHandler.WkGetWorkspaceTreeNode(wkPath);

                // The merge link uses the ancestor and source changesets of the xlink's merge
                // source, so changes stored during the nested restore are attributed to that
                // merge.
                PendingMergeLink xlinksStorerCurrentMerge =
                    new PendingMergeLink(
                        xlinkOowConflict.XlinkMergeSource.ancestorCsetId,
                        xlinkOowConflict.XlinkMergeSource.srcCsetId,
                        MergeTypeTranslator.GetMergeType(xlinkOowConflict.XlinkMergeSource));

                // From here until the finally block, every change the storer records belongs to
                // the xlinked repository.
                mergeChangesStorer.SetCurrentMergeLink(xlinksMountPWP, xlinksStorerCurrentMerge);

                // bSkipRoot is true because the root node is the xlink itself, and
                // ProcessAddedXlink has already placed it. Only its children are restored.
                DoRestoreTree(
                    wkInfo,
                    xlinksMountPWP, /* at this point, it's the mount of the xlinked repo */
                    wkPath,
                    xlinkOowConflict.XlinkMergeSource,
                    /* at this point, the xlink doesn't contain the real fsProtection */
                    -1,
                    xlinkWkTreeNode.RevInfo, /* it's a xlink so it's the revision of the parent (not base of the tree) */
                    true,
                    progressNotifier,
                    wkOps, /* it'll use this one because we're going to pass the right
                            * mounpoint to update the workspace structure of the xlink. */
                    mergeChangesStorer, /* it'll use this one xlink's storer but the right
                                         * mount already passed */
                    xlinkWritableConflictsFinder,
                    notifyMergeMsg,
                    timers,
                    treeHandler,
                    updateProgress);
            }
            finally
            {
                // Runs even if the nested restore throws, so the storer never stays pointed at the
                // xlink's mount.
                mergeChangesStorer.SetCurrentMergeLink(currentMount, currentMerge);
            }
        }

        /// <summary>
        /// The three arrays are parallel: index i of paths, xlinks and fsProtections describe the
        /// same xlink. The loop is bounded by xlinks.Length, so the other two arrays must be at
        /// least that long. DoRestoreTree meets this because FillXlinkInfo appends to all three
        /// lists together.
        /// </summary>
        static void RestoreXlinks(
            WorkspaceInfo wkInfo,
            string[] paths,
            Codice.Client.Commands.Xlinks.ClientXlink[] xlinks,
            int[] fsProtections,
            StoreMergedChanges changesStorer,
            WritableXlinkConflictsFinder writableConflictsFinder,
            MergeWorkspaceOperations wkOps,
            IWorkspaceTreeHandler treeHandler,
            NotifyMergeProgress progressNotifier,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            ApplyMerge.Timers timers,
            UpdateProgress updateProgress)
        {
            for (int i = 0; i < xlinks.Length; i++)
            {
                RestoreXlink(
                    wkInfo, paths[i], xlinks[i], fsProtections[i],
                    changesStorer, writableConflictsFinder,
                    wkOps, treeHandler, progressNotifier,
                    notifyMergeMsg, timers, updateProgress);
            }
        }

        /// <summary>
        /// Fetches the tree for revInfo, collects what to restore, and applies the results in three
        /// steps: copy revisions into place, re-add xlinks, then check out the collected
        /// directories. Each step runs only when its list is non-empty. mount supplies the
        /// repository spec for the copies, and it is also the mount used to look up already loaded
        /// items.
        /// </summary>
        static void DoRestoreTree(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            string wkPath,
            MergeSource mergeSource,
            int fsProtection,
            RevisionInfo revInfo,
            bool bSkipRoot,
            NotifyMergeProgress progressNotifier,
            MergeWorkspaceOperations wkOps,
            StoreMergedChanges changesStorer,
            WritableXlinkConflictsFinder writableConflictsFinder,
            ApplyMerge.INotifyMessage notifyMergeMsg,
            ApplyMerge.Timers timers,
            IWorkspaceTreeHandler treeHandler,
            UpdateProgress updateProgress)
        {
            TreeNode rootTree = GetTreeFromRevision(mergeSource, wkPath, revInfo);
            // The root's protection is replaced with the caller's value: the deleted item's own
            // protection, or -1 when restoring xlink contents.
            rootTree.ItemFSProtection = fsProtection;

            RestoredInfo restoredInfo = GetRestoredInfo(
                wkInfo, mergeSource.repInfo, mount, wkPath, rootTree, bSkipRoot, treeHandler);

            // Regular revisions are copied before xlinks are re-added, and checkouts run last over
            // the directories gathered during the walk.
            if (restoredInfo.RevsWkNodesToCopy.Count > 0)
            {
                List<RevisionInfo> copiedRevInfos;

                CopyOperationsApplier.ProcessCopies(
                    wkInfo,
                    mount.RepSpec,
                    restoredInfo.RevsWkNodesToCopy,
                    CopyOperationsApplier.MergeDownloadOptions.None,
                    MergeChangeType.Copied,
                    progressNotifier,
                    wkOps,
                    changesStorer,
                    notifyMergeMsg,
                    timers,
                    updateProgress,
                    out copiedRevInfos);
            }

            if (restoredInfo.XlinkPathsToCopy.Count > 0)
            {
                RestoreXlinks(
                    wkInfo,
                    restoredInfo.XlinkPathsToCopy.ToArray(),
                    restoredInfo.XlinksToCopy.ToArray(),
                    restoredInfo.XlinksFsProtectionsToCopy.ToArray(),
                    changesStorer,
                    writableConflictsFinder,
                    wkOps,
                    treeHandler,
                    progressNotifier,
                    notifyMergeMsg,
                    timers,
                    updateProgress);
            }

            // Checkout runs once over all collected paths rather than once per directory.
            if (restoredInfo.PathsToCheckout.Count > 0)
                wkOps.OpCheckout(restoredInfo.PathsToCheckout.ToArray(), OpCheckoutOptions.None);
        }

        /// <summary>
        /// With bSkipRoot false, the walk starts at the root itself at wkPath. With true, it starts
        /// at each child at wkPath/child.Name and leaves the root untouched. A root with no
        /// children and bSkipRoot true yields an empty RestoredInfo, so DoRestoreTree does nothing.
        /// </summary>
        static RestoredInfo GetRestoredInfo(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            MountPointWithPath mount,
            string wkPath,
            TreeNode tree,
            bool bSkipRoot,
            IWorkspaceTreeHandler treeHandler)
        {
            // If a revision is already loaded (for example copied from another
            // place, because a developer has moved a folder with changes), its changes
            // will be loaded twice: once by the copy, and one by the checkout.
            // To prevent this behavior, filter the changes to load from the tree revisions.
            // A working bit of info is the item id: if the item appears once at
            // repository level, the item id will be the same in all its revisions, so
            // by caching the loaded item ids we know if a revision is already loaded.
            IDictionary loadedItems = GetLoadedItems(
                wkInfo, mount, tree, treeHandler);

            RestoredInfo info = new RestoredInfo();

            if (!bSkipRoot)
            {
                FillRestoreInfoFromTree(
                    repInfo, wkPath, tree, loadedItems, info);
                return info;
            }

            if (!tree.HasChildren)
                return info;

            foreach (TreeNode child in tree.Children)
            {
                string path = Path.Combine(wkPath, child.Name);
                FillRestoreInfoFromTree(repInfo, path,
                    child, loadedItems, info);
            }

            return info;
        }

        /// <summary>
        /// The loaded-items lookup is fetched only when the root is a directory revision. For a
        /// file root, or a root with no RevInfo, an empty dictionary is returned, so nothing is
        /// filtered. Keys are compared against item ids and xlink GUIDs.
        /// </summary>
        static IDictionary GetLoadedItems(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            TreeNode node,
            IWorkspaceTreeHandler treeHandler)
        {
            if (node.RevInfo == null ||
                node.RevInfo.Type != EnumRevisionType.enDirectory)
                return new Dictionary<object, object>();

            return treeHandler.GetLoadedItems(wkInfo, mount);
        }

        /// <summary>
        /// Recursive pre-order walk that fills info. An item or xlink that is already loaded is not
        /// copied, its subtree is not visited, and its parent directory is scheduled for checkout.
        /// For example, restoring src where src/a is already loaded elsewhere puts src in
        /// PathsToCheckout and skips everything under src/a.
        /// </summary>
        static void FillRestoreInfoFromTree(
            RepositoryInfo repInfo,
            string path,
            TreeNode node,
            IDictionary loadedItems,
            RestoredInfo info)
        {
            if (XlinkTreeNode.IsXlinkNode(node))
            {
                XlinkTreeNode xlinkNode = (XlinkTreeNode)node;

                if (IsXlinkAlreadyLoaded(path, xlinkNode, loadedItems))
                {
                    AddPathToCheckout(Path.GetDirectoryName(path), info);
                    return;
                }

                // Xlinks are leaves in this walk. Their contents are not visited here but restored
                // later by RestoreXlink.
                FillXlinkInfo(repInfo, path, xlinkNode, loadedItems, info);
                return;
            }

            if (IsItemAlreadyLoaded(path, node, loadedItems))
            {
                AddPathToCheckout(Path.GetDirectoryName(path), info);
                return;
            }

            // The node's own revision is recorded before its children, so a directory precedes its
            // contents in RevsWkNodesToCopy.
            FillRevInfo(repInfo.GetRepSpec(), path,
                node, loadedItems, info);

            if (!node.HasChildren)
                return;

            foreach (TreeNode child in node.Children)
            {
                string childPath = Path.Combine(path, child.Name);
                FillRestoreInfoFromTree(
                    repInfo, childPath, child, loadedItems, info);
            }
        }

        static void FillXlinkInfo(
            RepositoryInfo repInfo,
            string path,
            XlinkTreeNode xlinkNode,
            IDictionary loadedItems,
            RestoredInfo info)
        {
            info.XlinkPathsToCopy.Add(path);
            info.XlinksFsProtectionsToCopy.Add(xlinkNode.ItemFSProtection);
            info.XlinksToCopy.Add(
                XlinkResolver.Get().ConvertXlinkToClientXlink(
                    xlinkNode.Xlink, repInfo));
        }

        /// <summary>
        /// A revision with a positive Id is copied as it is. Otherwise a clone is made whose Id is
        /// replaced by its ParentId, and that parent revision is copied instead. For example, Id 0
        /// with ParentId 120 copies revision 120. If that revision is a directory, its path is also
        /// scheduled for checkout.
        /// </summary>
        static void FillRevInfo(
            RepositorySpec repSpec,
            string path,
            TreeNode node,
            IDictionary loadedItems,
            RestoredInfo info)
        {
            if (node.RevInfo.Id > 0)
            {
                info.RevsWkNodesToCopy.Add(
                    WorkspaceNodeBuilder.CreateStandardNode(
                        repSpec,
                        node.RevInfo,
                        null,
                        path,
                        node.ItemFSProtection));

                return;
            }

            RevisionInfo parentRevInfo = RevisionInfoCloner.CloneRevision(
                node.RevInfo);

            parentRevInfo.Id = parentRevInfo.ParentId;

            info.RevsWkNodesToCopy.Add(
                WorkspaceNodeBuilder.CreateStandardNode(
                    repSpec,
                    parentRevInfo,
                    null,
                    path,
                    node.ItemFSProtection));

            // Only directories restored from a parent revision are checked out; files are not.
            if (parentRevInfo.Type != EnumRevisionType.enDirectory)
                return;

            AddPathToCheckout(path, info);
        }

        /// <summary>
        /// Xlinks are matched by GUID, whereas regular items are matched by item id in
        /// IsItemAlreadyLoaded.
        /// </summary>
        static bool IsXlinkAlreadyLoaded(
            string path,
            XlinkTreeNode xlinkNode,
            IDictionary loadedItems)
        {
            if (!loadedItems.Contains(xlinkNode.Xlink.GUID))
                return false;

            mLog.DebugFormat(
                "The xlink '{0}' ({1}) has not been restored because it's already " +
                "loaded on a different position",
                path, xlinkNode.Xlink.GUID);

            return true;
        }

        static bool IsItemAlreadyLoaded(
            string path,
            TreeNode node,
            IDictionary loadedItems)
        {
            if (!loadedItems.Contains(node.RevInfo.ItemId))
                return false;

            mLog.DebugFormat(
                "The item '{0}' ({1}) has not been restored because it's already " +
                "loaded on a different position",
                path, node.RevInfo.ItemId);

            return true;
        }

        /// <summary>
        /// Adds the path only if it is not already there, so several loaded siblings add their
        /// shared parent once. The check is a linear List.Contains.
        /// </summary>
        static void AddPathToCheckout(string path, RestoredInfo info)
        {
            if (info.PathsToCheckout.Contains(path))
                return;

            info.PathsToCheckout.Add(path);
        }

        /// <summary>
        /// For a positive Id, fetches the recursive, unpruned tree by item id and changeset from
        /// the revision's repository. Otherwise it asks the server for the tree of the virtual
        /// revision in the merge source. A null result from either path becomes an exception with
        /// the localized RevisionNotFound message, so callers never receive null.
        /// </summary>
        static TreeNode GetTreeFromRevision(
            MergeSource mergeSource,
            string wkPath,
            RevisionInfo revInfo)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
                mergeSource.repInfo.Server);

            TreeNode tree = null;

            if (revInfo.Id > 0)
            {
                var revSpec = new RevSpec();
                revSpec.itemId = revInfo.ItemId; /* could be 0 */
                revSpec.changesetNumber = revInfo.Changeset;

                tree = RevisionTreeRetriever.GetRevisionTree(
                    revInfo.RepId, revSpec, itemHandler,
                    TreeOptions.Recursive | TreeOptions.DontAllowPrune);
            }
            else
            {
                SerializedTreeNode serializedTree =
                    itemHandler.GetChangesetTreeForVirtualRevision(
                        mergeSource, revInfo.ItemId);

                tree = (serializedTree != null) ? serializedTree.Data : null;
            }

            if (tree == null)
                throw new Exception(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.RevisionNotFound));

            return tree;
        }

        /// <summary>
        /// Shared logger for the restore messages in this class.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Merge");

        /// <summary>
        /// Accumulates the results of one walk. XlinkPathsToCopy, XlinksToCopy and
        /// XlinksFsProtectionsToCopy are appended together and stay index-aligned. PathsToCheckout
        /// holds each path only once.
        /// </summary>
        class RestoredInfo
        {
            internal List<WorkspaceTreeNode> RevsWkNodesToCopy =
                new List<WorkspaceTreeNode>();
            internal List<string> XlinkPathsToCopy =
                new List<string>();
            internal List<Codice.Client.Commands.Xlinks.ClientXlink> XlinksToCopy =
                new List<Codice.Client.Commands.Xlinks.ClientXlink>();
            internal List<int> XlinksFsProtectionsToCopy =
                new List<int>();
            internal List<string> PathsToCheckout =
                new List<string>();
        }
    }
}
