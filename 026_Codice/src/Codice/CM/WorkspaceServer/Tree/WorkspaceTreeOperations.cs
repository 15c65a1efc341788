/*
 * Keeps a workspace's loaded-item tree and its pending-changes tree in step while applying add,
 * delete, move, copy, checkout, load, unload, xlink and checkin operations. Every method first
 * gets the shared WorkspaceTree from WorkspaceTreeCache for the workspace, takes its reader lock
 * for queries or its writer lock for edits, and releases it in a finally block. While the lock is
 * held, the "Unsafe" tree accessors and the inherited TreeOperations methods (Checkout, Delete,
 * Move, Copy, Checkin and so on) act directly on the live changes tree. Workspace paths are turned
 * into repository-style cm paths with WorkspacePath before they touch the changes tree. The base
 * class calls back through the overrides here to read workspace nodes and turn them into changed
 * nodes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.CM.WorkspaceServer.Tree.Changes;
using Codice.CM.WorkspaceServer.Tree.Checkin;
using Codice.CM.WorkspaceServer.Tree.GameUI;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree
{
    /// <summary>
    /// Derives from TreeOperations so the generic change-tracking logic can work on this
    /// workspace's trees; each instance is bound to one WorkspaceInfo.
    /// </summary>
    public class WorkspaceTreeOperations : TreeOperations
    {
        /// <summary>
        /// Selects which cached WorkspaceTree every call works on, and supplies the client root
        /// path used for every path conversion.
        /// </summary>
        protected WorkspaceInfo mWkInfo;
        /// <summary>
        /// Created lazily by GetTransformerRulesOperations and then reused for this instance's
        /// lifetime.
        /// </summary>
        TransformerRulesOperations mRulesOperations = null;

        internal WorkspaceTreeOperations(
            WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Clears the changes tree through the WorkspaceTree itself; unlike the other edits, no
        /// lock is taken here.
        /// </summary>
        public override void CleanChanges()
        {
            WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).CleanChangesTree();
        }

        /// <summary>
        /// Reports any pending change at all: a null changes tree means nothing is changed, so no
        /// walk is needed.
        /// </summary>
        public bool HasChanges()
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                TreeChangedNode wkTreeChanges = wkTree.UnsafeGetInternalChangesTree(false);

                return wkTreeChanges != null;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns true only when the changed node at the path has children, so a path whose own
        /// node is changed but has no children below it gives false, as does a path with no changed
        /// node.
        /// </summary>
        public bool HasChangesInside(string fullPath)
        {
            string cmPath = WorkspacePath.CmPathFromWorkspacePath(fullPath, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                TreeChangedNode changedTree = GetChangesTree(cmPath);

                if (changedTree == null)
                    return false;

                return changedTree.HasChildren;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// A path counts as checked out only when a changed node exists for it and carries the
        /// checkout flag; a path absent from the changes tree gives false.
        /// </summary>
        public bool IsCheckedOut(string fullPath)
        {
            string cmPath = WorkspacePath.CmPathFromWorkspacePath(fullPath, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                TreeChangedNode changedTree = GetChangesTree(cmPath);

                return changedTree != null && changedTree.CheckedOut;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Converts each client path to a cm path one-to-one and delegates the filtering to
        /// GetChangesTreeForCmPaths.
        /// </summary>
        public TreeChangedNode GetChangesTreeForPaths(
            string[] paths, bool bRecursive, bool bIgnoreErrors,
            out List<ItemError> ignoredErrors)
        {
            string[] cmpaths = new string[paths.Length];

            for (int n = 0; n < paths.Length; n++)
            {
                cmpaths[n] = WorkspacePath.ClientToCM(paths[n], mWkInfo.ClientPath);
            }

            return GetChangesTreeForCmPaths(cmpaths, bRecursive, bIgnoreErrors, out ignoredErrors);
        }

        /// <summary>
        /// Builds a recursive view for one path with errors not ignored, so the error list it fills
        /// is dropped.
        /// </summary>
        public TreeChangedNode GetWorkspaceChangesTree(string wkPaths)
        {
            string[] cmPaths = new string[1];

            cmPaths[0] = WorkspacePath.ClientToCM(wkPaths, mWkInfo.ClientPath);

            List<ItemError> dummy;

            return GetChangesTreeForCmPaths(cmPaths, true, false, out dummy);
        }

        /// <summary>
        /// Returns a clone rather than the live node, so the caller can read it after the reader
        /// lock is released without racing writers; gives null when the path has no change.
        /// </summary>
        public TreeChangedNode GetChangedNodeForPath(string wkPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                string cmPath = WorkspacePath.ClientToCM(wkPath, mWkInfo.ClientPath);

                TreeChangedNode changedNode = TreeWalker.GetNodeForPath(
                    cmPath, GetCurrentChangesTree()) as TreeChangedNode;

                if (changedNode == null)
                    return null;

                return TreeChangedNodeCloner.CloneNode(changedNode);
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Works on a clone of the whole changes tree, handing the builder both the clone and the
        /// live tree, and returns the clone. The live tree is never given out. The result is null
        /// when there are no changes. When errors are ignored and at least one was recorded, the
        /// clone is returned only if it still has children, otherwise null.
        /// </summary>
        public TreeChangedNode GetChangesTreeForCmPaths(
            string[] cmpaths, bool bRecursive, bool bIgnoreErrors,
            out List<ItemError> ignoredErrors)
        {
            // Assigned before the lock so the out value is an empty list even on the early null
            // return.
            ignoredErrors = new List<ItemError>();

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                TreeChangedNode wkTreeChanges = GetCurrentChangesTree();

                if (wkTreeChanges == null)
                    return null;

                TreeChangedNode cloneChangedNode = TreeChangedNodeCloner.CloneNode(wkTreeChanges);

                // Copies and sorts the input so the caller's array is untouched and a directory
                // sorts ahead of paths that extend it, which FilterUnneededPaths relies on.
                List<string> sortCmPaths = new List<string>(cmpaths);
                sortCmPaths.Sort();

                // Only recursive builds drop nested paths, since a recursive build of a directory
                // already covers everything below it.
                if (bRecursive)
                    FilterUnneededPaths(sortCmPaths);

                ChangesTreeBuilder builder = new ChangesTreeBuilder(
                    cloneChangedNode,
                    wkTreeChanges,
                    bRecursive,
                    sortCmPaths,
                    bIgnoreErrors,
                    ignoredErrors);

                foreach (string cmpath in sortCmPaths)
                    builder.Build(cmpath);

                // Without ignored errors the clone is returned as is, even when the builder
                // removed all its children.
                if (!bIgnoreErrors || ignoredErrors.Count == 0)
                    return cloneChangedNode;

                if (cloneChangedNode.HasChildren)
                    return cloneChangedNode;

                return null;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Removes every path that PathHelper.IsContainedOn places under an earlier path in the
        /// sorted list. For example ["/a", "/a/b", "/c"] becomes ["/a", "/c"] when "/a/b" is
        /// reported inside "/a".
        /// </summary>
        void FilterUnneededPaths(List<string> sortedCmPaths)
        {
            // A single path has nothing to be nested under.
            if (sortedCmPaths.Count == 1)
                return;

            // Count is read on each pass, so removals made for an earlier entry shorten the later
            // outer passes.
            for (int n = 0; n < sortedCmPaths.Count - 1; n++)
            {
                string dir = sortedCmPaths[n];

                // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                for (int i = sortedCmPaths.Count - 1; i > n; i--)
                    if (PathHelper.IsContainedOn(sortedCmPaths[i], dir))
                        sortedCmPaths.RemoveAt(i);
            }
        }

        /// <summary>
        /// Hands the base class the live changes tree (possibly null) without taking a lock;
        /// callers in this class take the lock before using it.
        /// </summary>
        protected internal override TreeChangedNode GetCurrentChangesTree()
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).UnsafeGetInternalChangesTree(false);
        }

        /// <summary>
        /// Walks the live changes tree one name at a time and returns the live node, so callers can
        /// change it in place; they must hold the writer lock. For example "/src/a.cs" splits into
        /// "", "src" and "a.cs", and the walk follows "src" and then "a.cs". It returns null as
        /// soon as a segment is missing or when there is no changes tree.
        /// </summary>
        TreeChangedNode GetChangedNode(string cmpath)
        {
            TreeChangedNode wkTreeChanges = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).UnsafeGetInternalChangesTree(false);

            if (wkTreeChanges == null)
                return null;

            // The root needs no walk, and splitting "/" would give two empty segments.
            if (cmpath == "/")
                return wkTreeChanges;

            string[] dirs = cmpath.Split('/');
            //dirs[0] == ""

            for (int n = 1; n < dirs.Length; n++)
            {
                wkTreeChanges = wkTreeChanges.GetChildByName(dirs[n]) as TreeChangedNode;

                if (wkTreeChanges == null)
                    return null;
            }

            return wkTreeChanges;
        }

        /// <summary>
        /// Collects every checked-out node in the changes tree with its workspace path and
        /// repository spec; the result is empty when there are no changes.
        /// </summary>
        internal IList GetRevisionCheckouts()
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                List<RevisionCheckoutInfo> result = new List<RevisionCheckoutInfo>();
                // Reads the changes tree from the cache a second time instead of using wkTree;
                // both refer to the tree whose reader lock is held.
                TreeChangedNode wkTreeChanges = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).UnsafeGetInternalChangesTree(false);

                if (wkTreeChanges == null)
                    return result;

                FindCheckoutsOnTree(mWkInfo.ClientPath, wkTreeChanges, result);

                if (result == null || result.Count == 0)
                    return result;

                return result;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Checks the transformer rule restrictions first, so a rejected add leaves both trees
        /// untouched. It then creates the workspace nodes and afterwards records the add in the
        /// changes tree, all under one writer lock.
        /// </summary>
        public AddWorkspaceTreeNode AddOnWk(
            RepositoryInfo repInfo, AddInfo info, long coBrId, SEID owner)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                GetTransformerRulesOperations().CheckAddRestrictions(info);

                AddWorkspaceTreeNode newNode = AddOnWkTree(repInfo, info, coBrId, owner);
                AddOnChgTree(info);

                return newNode;
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Writes the xlink into the workspace tree as a checked-out revision on the working
        /// branch, then adds a matching Added node to the changes tree, under one writer lock so
        /// readers never see only one of the two.
        /// </summary>
        public void CreateXlink(
            string path, ClientXlink xlink, RevisionInfo xlinkRootRevision, int itemFsProtection,
            long workingBranchId)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                CreateXlinkOnWkTree(path, xlink, xlinkRootRevision, itemFsProtection, workingBranchId);
                CreateXlinkOnChgTree(path, xlink, xlinkRootRevision, itemFsProtection);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Keeps the node's existing GUID, and its expansion rules when the new xlink has none,
        /// then records the edit as a checkout through EditXlinkOnWk. Throws when the path is not
        /// loaded as an xlink.
        /// </summary>
        public void EditXlink(string path, ClientXlink xlink)
        {
            XlinkWorkspaceTreeNode wkNode = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).GetWorkspaceTree(
                path, false) as XlinkWorkspaceTreeNode;

            if (wkNode == null)
                throw new CmException("CANNOT_EDIT_XLINK", path);

            CopyExistingGuiAndRules(xlink, wkNode);

            EditXlinkOnWk(path, wkNode.RevInfo, xlink);
        }

        /// <summary>
        /// Same lookup and copy as EditXlink, but only the workspace tree is edited: no checkout or
        /// other change is recorded in the changes tree.
        /// </summary>
        public void EditXlinkWithoutCreatingChange(string path, ClientXlink xlink)
        {
            XlinkWorkspaceTreeNode wkNode = WorkspaceTreeCache.GetWorkspaceTree(
                mWkInfo).GetWorkspaceTree(path, false) as XlinkWorkspaceTreeNode;

            if(wkNode == null)
                throw new CmException("CANNOT_EDIT_XLINK", path);

            CopyExistingGuiAndRules(xlink, wkNode);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                wkTree.EditXlink(path, wkNode.RevInfo, xlink);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Requires a writable xlink. It works on a clone so the loaded node's xlink is not changed
        /// directly. When the rules already match it returns the clone without recording any
        /// change; otherwise it records a checkout edit with the new rules.
        /// </summary>
        public ClientXlink UpdateXlinkExpansionRules(
            string path, IList<ExpansionRule> newRules)
        {
            XlinkWorkspaceTreeNode wkNode = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                GetWorkspaceTree(path, false) as XlinkWorkspaceTreeNode;

            if (wkNode == null || !wkNode.Xlink.Writable)
                throw new CmException("CANNOT_EDIT_XLINK", path);

            ClientXlink updatedXlink = wkNode.Xlink.CloneClientXlink();

            if (AreSameExpansionRules(updatedXlink.ExpansionRules, newRules))
                return updatedXlink;

            updatedXlink.ExpansionRules = newRules;
            EditXlinkOnWk(path, wkNode.RevInfo, updatedXlink);
            return updatedXlink;
        }

        /// <summary>
        /// Only rules with bIsUserDefined false are accepted here; the assertion enforces that
        /// precondition.
        /// </summary>
        public void SetXlinkWorkingExpansionRule(string path, ExpansionRule workingRule)
        {
            CmAssert.AssertFalse(workingRule.bIsUserDefined);

            XlinkWorkspaceTreeNode wkNode = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                GetWorkspaceTree(path, false) as XlinkWorkspaceTreeNode;

            if (wkNode == null || !wkNode.Xlink.Writable)
                throw new CmException("CANNOT_EDIT_XLINK", path);

            // An xlink that already holds this rule is left alone, so no checkout is created.
            if (WorkingExpansionRuleSetter.ContainsExpansionRule(
                wkNode.Xlink.ExpansionRules, workingRule))
            {
                return;
            }

            ClientXlink updatedXlink = wkNode.Xlink.CloneClientXlink();

            updatedXlink.ExpansionRules = WorkingExpansionRuleSetter.SetWorkingExpansionRule(
                updatedXlink.ExpansionRules, workingRule);

            EditXlinkOnWk(path, wkNode.RevInfo, updatedXlink);
        }

        /// <summary>
        /// Updates the xlink node in place under the writer lock without touching the changes tree;
        /// identical rule sets return before the clone is made.
        /// </summary>
        public void UpdateXlinkExpansionRulesWithoutCreatingChange(
            string path, IList<ExpansionRule> newRules)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                XlinkWorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalNode(path) as XlinkWorkspaceTreeNode;

                if (wkNode == null || !wkNode.Xlink.Writable)
                    throw new CmException("CANNOT_EDIT_XLINK", path);

                if (AreSameExpansionRules(wkNode.Xlink.ExpansionRules, newRules))
                    return;

                ClientXlink updatedXlink = wkNode.Xlink.CloneClientXlink();
                updatedXlink.ExpansionRules = newRules;
                XlinkWorkspaceTreeNode.Update.UpdateXlink(wkNode, updatedXlink);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Moves the checked-out item in the changes tree to the given revision, then stores that
        /// revision on the workspace node wrapped as checked out on coBrId.
        /// </summary>
        public void RebaseCheckedOutItemOnWk(string wkPath, RevisionInfo rev, long coBrId)
        {
            string cmPath = WorkspacePath.ClientToCM(wkPath, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                RebaseCheckedOutItem(cmPath, rev);

                wkTree.UnsafeUpdateExistingNodeData(wkPath, CheckoutRevision(rev, coBrId));
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Returns false when nothing is loaded at the path; otherwise it checks out using the
        /// revision currently loaded there.
        /// </summary>
        public bool CheckoutOnWk(string path, long coBrId)
        {
            WorkspaceTreeNode wkNode = WorkspaceTreeCache.GetWorkspaceTree(
                mWkInfo).GetWorkspaceTree(path, false);

            if (wkNode == null)
                return false;

            return CheckoutOnWk(path, coBrId, wkNode.RevInfo);
        }

        /// <summary>
        /// An already checked-out revision returns false, so the changes tree never gets a second
        /// checkout for the same item.
        /// </summary>
        public bool CheckoutOnWk(string path, long coBrId, RevisionInfo rev)
        {
            if (rev.CheckedOut)
                return false;

            string cmPath = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                Checkout(cmPath);

                // The workspace node gets a checked-out copy of the revision bound to coBrId,
                // while the changes tree is marked through the base Checkout.
                RevisionInfo foCheckedOutRev = CheckoutRevision(rev, coBrId);

                wkTree.UnsafeUpdateExistingNodeData(path, foCheckedOutRev);
                return true;
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Throws "ISNOT_WK" when nothing is loaded at the path. Otherwise it updates the workspace
        /// node first and then the changes tree through the base method.
        /// </summary>
        public void SetItemFSProtectionOnWk(string path, int itemFSProtection)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalNode(path);

                if (wkNode == null)
                    throw new CmException("ISNOT_WK", path);

                WorkspaceTreeNode.Update.UpdateItemFsProtection(wkNode, itemFSProtection);

                SetItemFSProtection(WorkspacePath.ClientToCM(path, mWkInfo.ClientPath), itemFSProtection);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Order matters: restrictions are checked first, then the delete is recorded while the
        /// workspace node still exists (the GameUI branch reads it), then the item is removed and
        /// the parent's leftover structure is cleaned.
        /// </summary>
        public void RemoveOnWk(string path)
        {
            string cmPath = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                GetTransformerRulesOperations().CheckDeleteRestrictions(cmPath);

                ApplyDeleteOnChgTree(cmPath);
                wkTree.RemoveWorkspaceItem(path);

                UnsafeCleanChangedStructure.FromCmPath(WorkspacePath.GetParentDirectory(cmPath),
                    wkTree, TreeRevisionInfoCacheFactory.Get());
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Regular workspaces use the base Delete. GameUI workspaces instead build the changed node
        /// for the path and fill it from the workspace node being deleted.
        /// </summary>
        void ApplyDeleteOnChgTree(string cmPath)
        {
            if (!IsGameUIWorkspace())
            {
                Delete(cmPath);
                return;
            }

            TreeChangedNode node = ProcessTreeForNode(cmPath);
            WorkspaceTreeNode deletedNode = WorkspaceTreeCache.GetWorkspaceTree(
                mWkInfo).UnsafeGetInternalNodeFromCmPath(cmPath);

            DeletedChangedTreeBuilder.BuildDeletedItemChangedTree(deletedNode, node);
        }

        bool IsGameUIWorkspace()
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).IsGameUIWorkspace();
        }

        /// <summary>
        /// Checks move restrictions, moves in the changes tree and then the workspace tree, updates
        /// the transformer rules for the new location, and finally cleans empty structure left at
        /// either parent.
        /// </summary>
        public void MoveOnWk(string srcPath, string dstPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                string srcCmPath = WorkspacePath.ClientToCM(srcPath, mWkInfo.ClientPath);
                string dstCmPath = WorkspacePath.ClientToCM(dstPath, mWkInfo.ClientPath);

                GetTransformerRulesOperations().CheckMoveRestrictions(srcCmPath, dstCmPath);

                Move(srcCmPath, dstCmPath);
                wkTree.Move(srcPath, dstPath);

                GetTransformerRulesOperations().ApplyMoveOnRules(srcCmPath, dstCmPath);

                CleanStructureAfterMoving(srcCmPath, dstCmPath, wkTree, TreeRevisionInfoCacheFactory.Get());
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Moves only the workspace tree and updates the changes tree without recording a move; no
        /// restriction check or rule update is done.
        /// </summary>
        public void MoveWithoutCreatingChangesOnWk(string srcPath, string dstPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                wkTree.Move(srcPath, dstPath);

                string srcCmPath = WorkspacePath.ClientToCM(srcPath, mWkInfo.ClientPath);
                string dstCmPath = WorkspacePath.ClientToCM(dstPath, mWkInfo.ClientPath);

                MoveWithoutCreatingChanges(srcCmPath, dstCmPath);
                CleanStructureAfterMoving(srcCmPath, dstCmPath, wkTree, TreeRevisionInfoCacheFactory.Get());
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Replaces the loaded node with newNode. When the path has a changed node, that node is
        /// synced first: its revision and protection, the source side of a move destination, the
        /// checkout state and the xlink.
        /// </summary>
        public void LoadOnWk(WorkspaceTreeNode newNode)
        {
            string cmPath = WorkspacePath.ClientToCM(newNode.Name, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                TreeChangedNode node = GetChangedNode(cmPath);

                // With no pending change at the path, only the workspace tree needs the new node.
                if (node == null)
                {
                    wkTree.UpdateNode(newNode);
                    return;
                }

                // update changes tree here, still locked
                node.UpdateRevisionInfo(newNode.RevInfo);
                node.ItemFSProtection = newNode.ItemFsProtection;

                // A move destination also holds its source node, which must see the same revision.
                if (node.Status == TreeNodeStatus.MovedDst)
                {
                    ((TreeMovedNode)node).GetSource().UpdateRevisionInfo(newNode.RevInfo);
                }

                // When the change says checked out but the freshly loaded revision does not,
                // newNode is rewrapped as checked out, using the branch of the node currently
                // loaded at the same path.
                if (node.CheckedOut && !newNode.RevInfo.CheckedOut)
                {
                    // we have to recover the checkout status (we can load a normal version)
                    WorkspaceTreeNode parent = wkTree.GetWorkspaceTree(newNode.Name, false);
                    WorkspaceTreeNode.Update.UpdateRevisionInfo(newNode, CheckoutRevision(
                        newNode.RevInfo, parent.RevInfo.BranchId));
                }

                // The xlink is copied when either the changed node or the new node is an xlink, so
                // a node that stops being an xlink gets whatever GetXlink returns for newNode.
                if (node.Xlinked || XlinkWorkspaceTreeNode.IsXlinkWkNode(newNode))
                    node.Xlink = XlinkWorkspaceTreeNode.GetXlink(newNode);

                wkTree.UpdateNode(newNode);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Throws "ISNOT_WK" when nothing is loaded; the changes tree is only touched when it
        /// already has a node for the path.
        /// </summary>
        public void UpdateFsProtectionOnWk(string path, int fsProtection)
        {
            string cmPath = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalNode(path);

                if (wkNode == null)
                    throw new CmException("ISNOT_WK", path);

                WorkspaceTreeNode.Update.UpdateItemFsProtection(wkNode, fsProtection);

                TreeChangedNode node = GetChangedNode(cmPath);

                if (node == null)
                    return;

                // update changes tree here, still locked
                node.ItemFSProtection = fsProtection;
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Removes the item from the workspace tree, drops its pending changes and then cleans the
        /// parent's leftover structure, all under one writer lock.
        /// </summary>
        public void UnloadOnWk(string path)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                wkTree.RemoveWorkspaceItem(path);

                string cmPath = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);
                UnloadChanges(cmPath);

                UnsafeCleanChangedStructure.FromCmPath(WorkspacePath.GetParentDirectory(cmPath),
                    wkTree, TreeRevisionInfoCacheFactory.Get());
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Places a copied node at its path. When nothing is loaded there, it adds the node and
        /// records the copy with null and -2 as the previous revision and protection. When the same
        /// item is already loaded, it replaces that node's revision and local info and records the
        /// copy with the old values. A different item at the path is rejected.
        /// </summary>
        public void CopyOnWk(WorkspaceTreeNode copiedWkNode)
        {
            string cmPath = WorkspacePath.ClientToCM(copiedWkNode.Name, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                WorkspaceTreeNode replacedWkNode = wkTree.UnsafeGetInternalNode(copiedWkNode.Name);

                if (replacedWkNode == null)
                {
                    wkTree.UpdateNode(copiedWkNode);

                    Copy(cmPath, copiedWkNode.RevInfo, copiedWkNode.ItemFsProtection, null, -2);
                    return;
                }

                if (!IsSameItem(copiedWkNode, replacedWkNode))
                {
                    throw new NotSupportedException(string.Format(
                        "The item {0}@{1} can't be copied on path '{2}' because the item {3}@{4} " +
                        "is already loaded on this path.",
                        copiedWkNode.RevInfo.ItemId,
                        copiedWkNode.RepSpec,
                        copiedWkNode.Name,
                        replacedWkNode.RevInfo.ItemId,
                        replacedWkNode.RepSpec));
                }

                // Captured before the update below, which would otherwise overwrite the values
                // passed to Copy.
                RevisionInfo previousNodeRevision = replacedWkNode.RevInfo;
                int previousNodeFSProtection = replacedWkNode.ItemFsProtection;

                // The new revision goes through the revision info cache under the replaced node's
                // repository spec before it is stored on the node.
                WorkspaceTreeNode.Update.UpdateRevisionAndLocalInfo(
                    replacedWkNode,
                    TreeRevisionInfoCacheFactory.Get().Add(replacedWkNode.RepSpec, copiedWkNode.RevInfo),
                    copiedWkNode.LocalInfo);

                Copy(
                    cmPath, copiedWkNode.RevInfo, copiedWkNode.ItemFsProtection,
                    previousNodeRevision, previousNodeFSProtection);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Under one writer lock, clears changes (the whole tree on a full-workspace checkin,
        /// otherwise only under the base path), refreshes the loaded nodes from the checkin result
        /// and then updates the loaded changeset or xlink target. Returns the xlink nodes reported
        /// by the workspace-tree updater.
        /// </summary>
        public WorkspaceTreeNode[] CheckinOnWk(CheckinOperationData ciData, TreeNode ciResult, long ciCset, ClientXlink newXlinkTarget)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                if (ciData.bIsFullWorkspaceCheckin)
                {
                    CleanChanges();
                }
                else
                {
                    string cmPath = WorkspacePath.CmPathFromWorkspacePath(
                        ciData.WorkspaceBasePath, mWkInfo.ClientPath);

                    Checkin(cmPath, ciData.ChangedTree, ciResult);
                }

                WorkspaceTreeNode[] movedXlinks = UpdateLoadedWorkspaceNodes(ciData, ciResult);
                UpdateLoadedChangesetsAfterCheckin(ciData, ciCset, newXlinkTarget);

                return movedXlinks;
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Replaces only the modification time of each file, keeping its stored size and hash;
        /// paths that are not loaded or carry no local info are skipped.
        /// </summary>
        public void UpdateLocalTimestamps(
            List<FileWithContentUnchangedAndTimestampModified> fileTimestamps)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                foreach (FileWithContentUnchangedAndTimestampModified fileTime in fileTimestamps)
                {
                    WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalNode(fileTime.Path);

                    if (wkNode == null || wkNode.LocalInfo == null)
                        continue;

                    FileLocalInfo newTimestamps = new FileLocalInfo(
                        fileTime.LastModifiedUtc, wkNode.LocalInfo.Size, wkNode.LocalInfo.Hash);

                    WorkspaceTreeNode.Update.UpdateLocalInfo(wkNode, newTimestamps);
                }
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Delegates the node refresh to CheckinWorkspaceTreeUpdater, which builds its own view
        /// from mWkInfo.
        /// </summary>
        WorkspaceTreeNode[] UpdateLoadedWorkspaceNodes(
            CheckinOperationData ciData, TreeNode ciResult)
        {
            CheckinWorkspaceTreeUpdater cheWkTreeUpdater = new CheckinWorkspaceTreeUpdater(mWkInfo);
            return cheWkTreeUpdater.UpdateCheckedInWorkspaceTree(ciData, ciResult);
        }

        /// <summary>
        /// A checkin from the workspace root moves the whole workspace to the new changeset. A
        /// checkin rooted at an xlink with a new target instead edits that xlink and records it as
        /// checked in. Any other base path changes nothing here.
        /// </summary>
        void UpdateLoadedChangesetsAfterCheckin(
            CheckinOperationData ciData, long ciCset, ClientXlink newXlinkTarget)
        {
            bool bIsEverythingCheckedIn = PathHelper.IsSameCleanPath(
                mWkInfo.ClientPath, ciData.WorkspaceBasePath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);

            if (bIsEverythingCheckedIn)
            {
                wkTree.UpdateLoadedChangeset(ciCset);
                return;
            }

            WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalNode(ciData.WorkspaceBasePath);

            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode))
                return;

            if (newXlinkTarget == null)
                return;

            wkTree.EditXlink(ciData.WorkspaceBasePath, wkNode.RevInfo, newXlinkTarget);

            EditXlinkOnWkAfterCheckin(ciData.WorkspaceBasePath, wkNode.RevInfo, newXlinkTarget);
        }

        /// <summary>
        /// Builds the remover from the live changes tree, the transformer rules and the id of the
        /// mount holding cmPath; a path with no mount fails the assertion.
        /// </summary>
        protected override ChangesRemover GetChangesRemover(string cmPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            MountPointWithPath wkMount = wkTree.GetMountPointFromCmPath(cmPath);

            CmAssert.AssertIsNotNull(wkMount,
                string.Format("ChangesRemover: The mount for the path {0} wan't found", cmPath));

            return new ChangesRemover(
                GetCurrentChangesTree(), wkTree.UnsafeGetTransformerRules(), wkMount.Id);
        }

        /// <summary>
        /// Creates the changed-node chain for cmPath under the writer lock without adding any
        /// change of its own.
        /// </summary>
        internal void GenerateStructureChange(string cmPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                ProcessTreeForNode(cmPath);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Finds every leaf of the changes tree, and for each one whose Normal flag is set, cleans
        /// structure upward from it, so leftover unchanged leaves are pruned; leaves carrying real
        /// changes are kept.
        /// </summary>
        public void CleanStructureChanges()
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                List<TreeChangedNode> sheets = GetTreeChangedSheets();

                if (sheets == null || sheets.Count == 0)
                    return;

                foreach (TreeChangedNode sheetNode in sheets)
                {
                    if (!sheetNode.Normal)
                        continue;

                    UnsafeCleanChangedStructure.FromChgNode(sheetNode, wkTree, TreeRevisionInfoCacheFactory.Get());
                }
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Sets the revision type on the workspace node and then on the changed node, including
        /// both ends of a move.
        /// </summary>
        internal void ChangeRevisionTypeOnWk(string path, EnumRevisionType revType)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                WorkspaceTreeNode node = wkTree.UnsafeGetInternalNode(path);
                node.RevInfo.Type = revType;

                ChangeRevisionType(WorkspacePath.ClientToCM(path, mWkInfo.ClientPath), revType);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Passes true to UnsafeGetInternalChangesTree where the read paths pass false, then lets
        /// the base class build the changed-node path against the workspace root node.
        /// </summary>
        protected override TreeChangedNode ProcessTreeForNode(string cmpath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            TreeChangedNode changes = wkTree.UnsafeGetInternalChangesTree(true);

            WorkspaceTreeNode wkInternalNode = wkTree.UnsafeGetInternalRootNode();
            return base.ProcessTreeForNode(changes, wkInternalNode, cmpath);
        }

        /// <summary>
        /// Depth-first, parent before children: each node's path is the parent path combined with
        /// its name, and checked-out nodes are added with the repository spec that owns that path.
        /// </summary>
        void FindCheckoutsOnTree(
            string wkpath, TreeChangedNode node, List<RevisionCheckoutInfo> result)
        {
            string nodePath = Path.Combine(wkpath, node.Name);

            if (node.CheckedOut)
            {
                RevisionCheckoutInfo checkoutInfo = new RevisionCheckoutInfo();
                checkoutInfo.revInfo = node.RevInfo;
                checkoutInfo.wkPath = nodePath;
                checkoutInfo.repSpec = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).GetRepSpecForItem(nodePath);

                result.Add(checkoutInfo);
            }

            if (!node.HasChildren)
                return;

            foreach (TreeChangedNode child in node.Children)
                FindCheckoutsOnTree(nodePath, child, result);
        }

        /// <summary>
        /// Error messages show workspace paths rather than cm paths.
        /// </summary>
        protected override string DisplayErrorPath(string cmpath)
        {
            return GetWorkspacePathFromCmPath(cmpath);
        }

        /// <summary>
        /// Lets the base class walk the workspace tree by name without knowing the
        /// WorkspaceTreeNode type.
        /// </summary>
        protected override object GetTreeChildByName(string name, object node)
        {
            WorkspaceTreeNode parent = node as WorkspaceTreeNode;
            return ChildByNameFinder.FindChildByName(name, parent);
        }

        /// <summary>
        /// The base class passes untyped nodes; anything other than a WorkspaceTreeNode fails the
        /// assertion.
        /// </summary>
        protected override TreeChangedNode BuildTreeChangedNodeFromTreeNode(object treeNode)
        {
            WorkspaceTreeNode wkTreeNode = treeNode as WorkspaceTreeNode;
            CmAssert.AssertIsNotNull(wkTreeNode);

            return ChangedNodeBuilder.BuildFromWorkspaceTreeNode(wkTreeNode);
        }

        internal void EditXlinkOnWk(string path, RevisionInfo rev, ClientXlink newXlink)
        {
            EditXlinkOnWk(path, rev, newXlink, false);
        }

        internal void EditXlinkOnWkAfterCheckin(string path, RevisionInfo rev, ClientXlink newXlink)
        {
            EditXlinkOnWk(path, rev, newXlink, true);
        }

        /// <summary>
        /// Records the edit as a checkout in the changes tree, optionally marks it as a checked-in
        /// xlink, and stores the new xlink on the workspace node with a checked-out revision that
        /// keeps the revision's own branch.
        /// </summary>
        void EditXlinkOnWk(
            string path, RevisionInfo rev, ClientXlink newXlink, bool bIsAfterCheckin)
        {
            string cmPath = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();

            try
            {
                Checkout(cmPath);

                if (bIsAfterCheckin)
                    MarkXlinkAsCheckedIn(cmPath);

                // A revision that is already checked out is kept as given, so it is not wrapped
                // twice.
                if (!rev.CheckedOut)
                    rev = CheckoutRevision(rev, rev.BranchId);

                wkTree.EditXlink(path, rev, newXlink);
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// The workspace tree gets the xlink root revision wrapped as checked out on brId.
        /// </summary>
        void CreateXlinkOnWkTree(
            string path, ClientXlink xlink, RevisionInfo xlinkRootRevision,
            int itemFsProtection, long brId)
        {
            RevisionInfo rev = CheckoutRevision(xlinkRootRevision, brId);

            WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).CreateXlink(
                path, xlink, rev, itemFsProtection);
        }

        /// <summary>
        /// Builds the changed-node chain down to the parent directory and adds the xlink under it
        /// as Added and checked out, named after xlink.Name.
        /// </summary>
        void CreateXlinkOnChgTree(
            string path, ClientXlink xlink, RevisionInfo xlinkRootRevision, int fsProtection)
        {
            string parent = WorkspacePath.GetParentDirectory(
                WorkspacePath.ClientToCM(path, mWkInfo.ClientPath));

            TreeChangedNode parentRevNode = ProcessTreeForNode(parent);

            TreeChangedNode treeRevNode = new TreeChangedNode(
                xlink.Name, xlinkRootRevision, TreeNodeStatus.Added);
            treeRevNode.ItemFSProtection = fsProtection;
            treeRevNode.Xlink = xlink;
            treeRevNode.CheckedOut = true;

            parentRevNode.AddChild(treeRevNode);
        }

        /// <summary>
        /// Null equals only null; otherwise the counts must match and every new rule must be found
        /// in the current list, with order ignored.
        /// </summary>
        bool AreSameExpansionRules(
            IList<ExpansionRule> currentRules, IList<ExpansionRule> newRules)
        {
            if (currentRules == null)
                return newRules == null;

            if (newRules == null)
                return false;

            if (currentRules.Count != newRules.Count)
                return false;

            foreach (ExpansionRule rule in newRules)
            {
                if (!WorkingExpansionRuleSetter.ContainsExpansionRule(currentRules, rule))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The parent directory of the added path must be non-empty; the created workspace nodes
        /// are returned together with that parent path for the caller.
        /// </summary>
        AddWorkspaceTreeNode AddOnWkTree(
            RepositoryInfo repInfo, AddInfo info, long coBrId, SEID owner)
        {
            string parentClientPath = Path.GetDirectoryName(info.Name);
            CmAssert.CheckForEmptyStringParam(parentClientPath);

            WorkspaceTreeNode wkTreeNodes = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).CreateTreeNodes(
                repInfo, info, coBrId, owner);

            AddWorkspaceTreeNode addedNode = new AddWorkspaceTreeNode(
                parentClientPath, wkTreeNodes);

            return addedNode;
        }

        /// <summary>
        /// Records the add in the changes tree under the cm form of the added path.
        /// </summary>
        void AddOnChgTree(AddInfo info)
        {
            string cmPath = WorkspacePath.ClientToCM(info.Name, mWkInfo.ClientPath);

            base.Add(cmPath, info);
        }

        /// <summary>
        /// A rename within one directory cleans that directory once; a move across directories
        /// cleans the destination parent and then the source parent.
        /// </summary>
        static void CleanStructureAfterMoving(
            string srcCmPath, string dstCmPath,
            WorkspaceTree unsafeWkTree, IWorkspaceRevisionInfoCache wkRevInfoCache)
        {
            string srcParent = WorkspacePath.GetParentDirectory(srcCmPath);
            string dstParent = WorkspacePath.GetParentDirectory(dstCmPath);

            if (!PathHelper.IsSamePath(srcParent, dstParent))
            {
                UnsafeCleanChangedStructure.FromCmPath(dstParent, unsafeWkTree, wkRevInfoCache);
            }

            UnsafeCleanChangedStructure.FromCmPath(srcParent, unsafeWkTree, wkRevInfoCache);
        }

        string GetWorkspacePathFromCmPath(string cmPath)
        {
            return WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath, GetDirSep(mWkInfo));
        }

        /// <summary>
        /// The separator is computed once, from the ClientPath of whichever workspace asks first,
        /// and then reused by every instance, since the fields are static.
        /// </summary>
        static char GetDirSep(WorkspaceInfo wkInfo)
        {
            if (mDirSep == MDIRSEP_NOT_INITIALIZED)
                mDirSep = WorkspacePath.GetDirectorySeparator(wkInfo.ClientPath);

            return mDirSep;
        }

        /// <summary>
        /// Does nothing when the path has no changed node; for moved nodes the source and
        /// destination nodes are updated too.
        /// </summary>
        void ChangeRevisionType(string cmPath, EnumRevisionType revType)
        {
            TreeChangedNode node = GetChangedNode(cmPath);

            if (node == null)
                return;

            node.RevInfo.Type = revType;

            if (!node.Moved)
                return;

            (node as TreeMovedNode).GetSource().RevInfo.Type = revType;
            (node as TreeMovedNode).GetDestination().RevInfo.Type = revType;
        }

        /// <summary>
        /// Breadth-first search collecting every changed node without children. A root with no
        /// children is itself returned as the only leaf, and a missing changes tree gives an empty
        /// list.
        /// </summary>
        List<TreeChangedNode> GetTreeChangedSheets()
        {
            List<TreeChangedNode> sheetList = new List<TreeChangedNode>();

            TreeChangedNode rootNode = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).UnsafeGetInternalChangesTree(false);

            if (rootNode == null)
                return sheetList;

            Queue<TreeChangedNode> remaining = new Queue<TreeChangedNode>();
            remaining.Enqueue(rootNode);

            while (remaining.Count > 0)
            {
                rootNode = remaining.Dequeue();

                if (!rootNode.HasChildren)
                {
                    sheetList.Add(rootNode);
                    continue;
                }

                foreach (TreeChangedNode child in rootNode.Children)
                {
                    remaining.Enqueue(child);
                }
            }

            return sheetList;
        }

        /// <summary>
        /// Sentinel meaning the separator has not been computed yet; GetDirSep compares against it.
        /// </summary>
        static char MDIRSEP_NOT_INITIALIZED = 'A';
        static char mDirSep = MDIRSEP_NOT_INITIALIZED;

        /// <summary>
        /// Checks each xlink above the path. A read-only or unresolved xlink throws. Xlinks that
        /// are not checked out, or have no xlink change, are skipped. The first checked-out xlink
        /// whose change leaves the target unchanged, or that is marked as checked in, ends the
        /// check without error. Any other edited xlink throws.
        /// </summary>
        public void CheckIsUnderModifiableXlink(string wkPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);
            wkTree.AcquireReaderLock();

            try
            {
                List<XlinkWorkspaceTreeNode> xlinkParents =
                    wkTree.UnsafeGetXlinksParentsOf(wkPath);

                foreach (XlinkWorkspaceTreeNode xlinkParent in xlinkParents)
                {
                    if (!xlinkParent.Xlink.Writable)
                        throw new CmClientException("CANNOT_DO_CHANGE_READONLY_XLINK");

                    if (xlinkParent.Xlink.IsUnresolved)
                        throw new CmClientException("CANNOT_DO_CHANGE_UNRESOLVED_XLINK");

                    if(!xlinkParent.RevInfo.CheckedOut)
                        continue;

                    TreeChangedNode xlinkParentChange = TreeWalker.GetNodeForPath(
                        WorkspaceNodeOperations.GetCmPath(xlinkParent),
                        wkTree.UnsafeGetInternalChangesTree(false)) as TreeChangedNode;

                    if (xlinkParentChange == null || !xlinkParentChange.Xlinked)
                        continue;

                    if (!XlinkChangedChecker.IsTargetChanged(
                        xlinkParentChange.Xlink, xlinkParent.Xlink))
                    {
                        return;
                    }

                    if (xlinkParentChange.IsCheckedInXlink)
                        return;

                    throw new CmClientException("CANNOT_DO_CHANGE_EDITED_XLINK");
                }
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Rejects loading an xlink whose repository is already mounted at or above the target
        /// path, which would nest a repository inside itself.
        /// </summary>
        public void CheckRepositoryLoadedInsideItself(
            string wkPath, ClientXlink xlink)
        {
            string cmPath = WorkspacePath.ClientToCM(wkPath, mWkInfo.ClientPath);

            IList<MountPointWithPath> mountsParents = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                GetMountPointsParentsOfFromRootToBottom(cmPath);

            foreach (MountPointWithPath mountInfo in mountsParents)
            {
                if (!mountInfo.RepSpec.Equals(xlink.RepSpec))
                    continue;

                throw new RepositoryLoadedInsideItselfException(
                    xlink.RepSpec, cmPath, mountInfo.MountPath);
            }
        }

        /// <summary>
        /// Created on first use so instances that never hit a restriction check do not build one.
        /// </summary>
        TransformerRulesOperations GetTransformerRulesOperations()
        {
            if (mRulesOperations == null)
                mRulesOperations = new TransformerRulesOperations(mWkInfo);

            return mRulesOperations;
        }

        /// <summary>
        /// Two nodes are the same item only when both the item id and the repository spec match.
        /// </summary>
        bool IsSameItem(WorkspaceTreeNode copiedWkNode, WorkspaceTreeNode replacedWkNode)
        {
            return copiedWkNode.RevInfo.ItemId == replacedWkNode.RevInfo.ItemId &&
                copiedWkNode.RepSpec.Equals(replacedWkNode.RepSpec);
        }

        /// <summary>
        /// The incoming xlink always takes the loaded GUID, and takes the loaded expansion rules
        /// only when it has none of its own. The rules go into a new list so the two xlinks do not
        /// share one.
        /// </summary>
        static void CopyExistingGuiAndRules(ClientXlink xlink, XlinkWorkspaceTreeNode wkNode)
        {
            xlink.GUID = wkNode.Xlink.GUID;

            if (xlink.ExpansionRules != null || wkNode.Xlink.ExpansionRules == null)
                return;

            xlink.ExpansionRules = new List<ExpansionRule>(wkNode.Xlink.ExpansionRules);
        }
    }
}
