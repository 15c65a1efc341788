using System.Collections.Generic;
using System;

using Codice.LogWrapper;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.Tree;
using Codice.Client.BaseCommands.Import;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Import
{
    public abstract class ChangeApplier
    {
        protected Dictionary<string, Commit.Change> mDirsReplacedByFile =
         new Dictionary<string, Commit.Change>();

        protected ChangeApplier(
            ImportTreeOperations treeOps, ServerTree serverTree, TreeLoader treeLoader)
        {
            mTreeOps = treeOps;
            mServerTree = serverTree;
            mTreeLoader = treeLoader;
        }

        public void ApplyChanges(List<Commit.Change> changes, string csetId)
        {
            // Tree operations are reset for every changeset, so state from one changeset never
            // leaks into the next.
            mTreeOps.SetServerTree(mServerTree.Root);
            mTreeOps.CleanChanges();
            mDirsReplacedByFile.Clear();

            GetLocalItemIdSequencer().Reset();

            // A null change list still produces a changeset, as a root checkout with no content
            // changes.
            if (changes == null)
            {
                mTreeOps.Checkout("/");
                return;
            }

            mCsetId = csetId;
            mChangesToApply = 0;

            PushChangesInStack(changes);

            long loopsWithoutChanges = 0;

            // Changes are popped in their original order. A change that cannot be applied yet may
            // push itself back, so progress is measured by the stack shrinking.
            while (mChanges.Count > 0)
            {
                long pendingChanges = mChanges.Count;

                Commit.Change change = mChanges.Pop();

                ApplyChange(change);

                if (IsChangeApplied(pendingChanges))
                {
                    loopsWithoutChanges = 0;
                    continue;
                }

                // Give up once as many consecutive pops as there are pending changes have failed,
                // meaning every remaining change was tried without progress.
                if (AreThereChangesNotTried(loopsWithoutChanges, pendingChanges))
                {
                    loopsWithoutChanges++;
                    continue;
                }

                LogPendingChangesToProcess();
                mChanges.Clear();
                break;
            }

            // If nothing was applied, checking out the root still yields a changeset.
            if (!WasAnyChangeApplied())
            {
                mTreeOps.Checkout("/");
                return;
            }

            CheckoutCopiedDirsWithChanges(mTreeOps.GetInternalChangesTree());
            AdjustSymlinks(mTreeOps.GetInternalChangesTree());
        }

        void PushChangesInStack(List<Commit.Change> changes)
        {
            List<Commit.Change> deletesNotInTopTree = new List<Commit.Change>();

            // Iterating backwards makes the stack pop in stream order. File deletes that exist in
            // the server tree are pushed last, so they pop first and free their paths before adds
            // and moves run.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                Commit.Change change = changes[i];

                if (!(change is Commit.Deleted))
                {
                    mChanges.Push(change);
                    continue;
                }

                string pathDeleted = GetPath(((Commit.Deleted)change).Path);

                CM.Common.Tree.TreeNode item = mServerTree.Find(pathDeleted);

                if (item == null || item.IsDirectory())
                {
                    mChanges.Push(change);
                    continue;
                }

                deletesNotInTopTree.Add(change);

                continue;
            }

            for (int i = 0; i < deletesNotInTopTree.Count; i++)
            {
                mChanges.Push(deletesNotInTopTree[i]);
            }
        }

        void AdjustSymlinks(Codice.Client.Commands.Tree.TreeChangedNode node)
        {
            // 40960 is the mode value that this code treats as a symlink; such nodes get the
            // symlink revision type.
            if (node.ItemFSProtection == SYMLINK_FS_PROTECTION)
                node.RevInfo.Type = EnumRevisionType.enSymLink;

            if (node.Children == null)
                return;

            foreach (TreeChangedNode child in node.Children)
                AdjustSymlinks(child);
        }

        /// <returns>indicates if applied changes in the subtree were found</returns>
        bool CheckoutCopiedDirsWithChanges(Codice.Client.Commands.Tree.TreeChangedNode node)
        {
            ///
            /// cases to handle, consider aaa and bb created on the same cset as children of /
            /// 
            /// case 1: move bb under aaa, this cset should checkout aaa, otherwise, the move operation will fail
            /// 
            /// case 2: change aaa or bb or both, this cset should checkout aaa, otherwise, the changes will be skipped
            ///          (in fact they will fail since the directory is copied)
            /// 
            /// case 3: change x (where x is something on an older cset that is not updated by SyncTree) this cset 
            ///         should not checkout aaa nor bb because there is no MoveFrom operation involved, so, the directory
            ///         remains the same location as before (under /aaa) and as it was created, this way CheckedOut is false
            /// 
            /// case 4: change x/bbb this cset should checkout aaa but not the x subtree 
            /// 

            bool anyCheckedOutFound = node.CheckedOut || !node.Copied;
            if (node.Children == null)
                return anyCheckedOutFound;

            foreach (TreeChangedNode child in node.Children)
            {
                bool checkedOutInSubtree = CheckoutCopiedDirsWithChanges(child);

                if (checkedOutInSubtree && node.Copied)
                    node.CheckedOut = true;

                anyCheckedOutFound |= checkedOutInSubtree;
            }

            return anyCheckedOutFound;
        }

        protected void ApplyDeleted(Commit.Deleted d)
        {
            d.Path = GetPath(d.Path);

            if (mServerTree.Find(d.Path) != null)
                DoApplyDeleted(d.Path);

            else
                //for example the server can reject directories/files created out of a delete only commit (in order to ignore some files on sync)
                mLog.WarnFormat(
                    "Trying to delete an unexisting item [{0}], mark: {1}", d.Path, mCsetId);
        }

        protected void DoApplyDeleted(string path)
        {
            // The path was already deleted when the directory became a file; it still counts as
            // applied so the loop sees progress.
            if (mDirsReplacedByFile.ContainsKey(path))
            {
                // already deleted in directory to file conversion
                mChangesToApply++;
                return;
            }

            mTreeOps.Delete(path);
            mServerTree.Delete(path);
            mChangesToApply++;
        }

        protected string GetPath(string path)
        {
            return path.StartsWith("/") ? path : "/" + path;
        }

        protected abstract void ApplyChange(Commit.Change c);

        protected abstract void ApplyModified(Commit.ModifiedContent m);

        protected void ProcessNormalAdd(Commit.Modified m)
        {
            ProcessAdded(m);
            mChangesToApply++;
        }

        protected void ProcessAdded(Commit.Change added)
        {
            List<AddInfo> addInfos = GetAddInfos(added);
            ProcessAdded(addInfos);
        }

        protected void ProcessAdded(List<AddInfo> addInfos)
        {
            foreach (AddInfo addInfo in addInfos)
            {
                string path = addInfo.Name;
                FillLocalRevInfosForAddInfo(path, addInfo);

                mTreeOps.Add(path, addInfo);
                mServerTree.Add(path, addInfo);
            }
        }

        protected abstract void ApplyAdded(Commit.ModifiedContent m);

        /// <returns>indicates if conversion must do the add operation again</returns>
        protected bool ProcessModifiedBasedOnLoaded(
            Commit.ModifiedContent m, CM.Common.Tree.TreeNode loaded)
        {
            TreeChangedNode changedNode = mTreeOps.FindInChanged(m.Path);

            if (loaded == null && changedNode == null)
            {
                ApplyAdded(m);
                return true;
            }

            // A directory replaced by a file is deleted first and then added as a file. It is
            // recorded so a later explicit delete of the same path becomes a no-op.
            if (loaded != null && loaded.IsDirectory())
                //the item was converted from directory to file
            {
                DoApplyDeleted(m.Path);
                ApplyAdded(m);

                mDirsReplacedByFile.Add(m.Path, m);

                mLog.InfoFormat(
                    "The item {0} was converted from directory to file. cset mark: {1}",
                    m.Path, mCsetId);

                return true;
            }

            return false;
        }

        protected void ProcessNormalCheckout(Commit.Modified m)
        {
            mTreeOps.Checkout(m.Path);

            if (m.Chmod != -1)
            {
                mTreeOps.SetItemFSProtection(m.Path, m.Chmod);
            }

            mChangesToApply++;
        }

        protected bool ApplyRenamed(Commit.Renamed renamed)
        {
            renamed.SrcPath = GetPath(renamed.SrcPath);

            CM.Common.Tree.TreeNode src = mServerTree.Find(renamed.SrcPath);

            if (src == null)
            {
                mLog.WarnFormat(
                    "Can't apply move [{0}] to [{1}] because source can't be found. Cset mark {2}",
                    renamed.SrcPath, renamed.DstPath, mCsetId);
                return false;
            }

            renamed.DstPath = GetPath(renamed.DstPath);

            string dstParent = WorkspacePath.GetParentDirectory(renamed.DstPath, '/');

            // Moving an item under itself or into its own subtree cannot be done directly. It goes
            // through a temporary name and is retried later.
            if (IsMoveInside(renamed, dstParent))
            {
                ProcessTmpMoved(renamed);
                return false;
            }

            // A missing destination parent is created before the move; the path for this comes
            // from GetPathForMissingParents.
            if (IsMissingItem(dstParent))
                ProcessAdded(renamed);

            CM.Common.Tree.TreeNode dst = mServerTree.Find(renamed.DstPath);

            /// * dst == null : regular move
            if (dst == null)
            {
                DoApplyMove(renamed.SrcPath, renamed.DstPath);
                return true;
            }

            /// * (src == dst) : same path needed in case /trunk/a, /tag/a
            if (src == dst)
            {
                return false;
            }

            /// * failing because the dst is an empty directory
            if (dst.IsDirectory() && IsEmptyDirectory(dst))
            {
                mLog.InfoFormat(
                    "The destination of the move [{0}] to [{1}] is an empty directory. Remove it! Cset mark {2}",
                    renamed.SrcPath, renamed.DstPath, mCsetId);

                // the dst is empty
                DoApplyDeleted(renamed.DstPath);
                DoApplyMove(renamed.SrcPath, renamed.DstPath);
                return true;
            }

            // don't remove the next check :), for example:
            // #2 adds file `a`
            // #3 adds file `b` and executes mv `a` to `b`
            // #3 is applied in the moment of the move operation
            // the loop finishes and `b` was not created
            if (mChanges.Count == 0)
            {
                mLog.WarnFormat(
                    "Can't apply move [{0}] to [{1}] because dst already exists! Removing src!. Cset mark {2}",
                    renamed.SrcPath, renamed.DstPath, mCsetId);

                DoApplyDeleted(renamed.SrcPath);

                return false;
            }

            // The destination is still occupied, possibly by an item a later change moves away, so
            // this move is deferred behind the next change.
            RepositionRenameOperations(renamed);
            return true;
        }

        protected virtual string GetPathForMissingParents(Commit.Change change)
        {
            if (change is Commit.Modified)
                return ((Commit.Modified)change).Path;

            if (change is Commit.Renamed)
            {
                string dst = ((Commit.Renamed)change).DstPath;
                return WorkspacePath.GetParentDirectory(dst, '/');
            }

            return string.Empty;
        }

        protected bool IsMissingItem(string path)
        {
            return
               mServerTree.Find(path) == null &&
               mTreeOps.FindInChanged(path) == null;
        }

        protected ServerTree GetServerTree(long csetId)
        {
            CM.Common.Tree.TreeNode root = mTreeLoader.LoadTree(csetId);

            if (root == null)
                return null;

            return new ServerTree(root);
        }

        void ProcessTmpMoved(Commit.Renamed renamed)
        {
            //-> moves src to a temporary path near its origin
            //---> move foo/___/___/a to foo/a
            //---> move foo/b to foo/___/___/a/b
            //---> the second move base item is not included in the cset (thus, should not be moved but deleted)
            //---> so, moving it again at the end (a to foo/a) will do it ok

            string temporaryItemName = "temporary" + Guid.NewGuid().ToString();

            string pathBeforeTmpMove = renamed.SrcPath;

            // The source gets a unique sibling name so that its old path is free for the rest of
            // the changeset.
            renamed.SrcPath = WorkspacePath.CombineCmPath(
                WorkspacePath.GetParentDirectory(pathBeforeTmpMove, '/'), temporaryItemName);
            mTreeOps.Move(pathBeforeTmpMove, renamed.SrcPath);
            mServerTree.Move(pathBeforeTmpMove, renamed.SrcPath, mCsetId);
            RepositionRenameOperations(renamed);
        }

        static bool IsMoveInside(Commit.Renamed renamed, string parent)
        {
            return PathHelper.IsSamePath(renamed.SrcPath, parent) ||
                   PathHelper.IsParentOf(renamed.SrcPath, parent);
        }

        void RepositionRenameOperations(Commit.Renamed renamed)
        {
            mLog.InfoFormat(
               "Processing Cset mark:{0} pushing back move op {1} to {2}",
               mCsetId, renamed.SrcPath, renamed.DstPath);

            renamed.Repositioned = true;

            List<Commit.Change> list = new List<Commit.Change>();
            list.Add(renamed);

            Commit.Change lastChange = null;

            // Pops the next change, plus any deferred renames behind it, so deferred moves do not
            // keep swapping places with one another.
            do
            {
                if (mChanges.Count == 0)
                {
                    lastChange = null;
                    break;
                }

                lastChange = mChanges.Pop();

                mLog.InfoFormat(
                    "Processing Cset mark:{0} pushing back operation {1}",
                    mCsetId, lastChange.ToString());

                list.Add(lastChange);
            }

            //if last one is rename push also the others
            while (lastChange != null &&
                    (lastChange is Commit.Renamed)
                    && ((Commit.Renamed)lastChange).Repositioned);

            // Moves the last popped change to the front and reverses the list, so it is applied
            // next and the deferred rename follows it. For example [r, x] becomes [x, r], then is
            // pushed as r, x, and x pops first.
            ShiftList(list);

            list.Reverse();

            foreach (Commit.Change change in list)
                mChanges.Push(change);
        }

        void ShiftList<T>(List<T> list)
        {
            if (list == null || list.Count <= 1)
                return;

            T last = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);

            list.Insert(0, last);
        }

        void DoApplyMove(string srcpath, string dstpath)
        {
            mTreeOps.Move(srcpath, dstpath);
            mServerTree.Move(srcpath, dstpath, mCsetId);
            mChangesToApply++;
        }

        void FillLocalRevInfosForAddInfo(string path, AddInfo addInfo)
        {
            addInfo.RevInfo = LocalRevisionInfoBuilder.BuildLocalAddRevisionInfo(
                RepId.Invalid, -1L, GetLocalItemIdSequencer().GeItemId(), addInfo.InitialRevisionType, null);

            // Every added node, children included, gets a fresh local item id from the sequencer,
            // which is reset per changeset.
            if (addInfo.Children == null || addInfo.Children.Count == 0)
                return;

            foreach (AddInfo child in addInfo.Children)
            {
                string childPath = Codice.Client.Common.WorkspacePath.CombineCmPath(path, child.Name);
                FillLocalRevInfosForAddInfo(childPath, child);
            }
        }

        List<AddInfo> GetAddInfos(Commit.Change m)
        {
            string path = GetPathForMissingParents(m);

            List<string> missing = GetParentsToAdd(path);

            AttrChecker checker = new AttrChecker(null);

            //The current path will exist in the added directories / objects, 
            //  so no need to add one more time
            if (!missing.Contains(path))
            {
                missing.Add(path);
                checker.AddEntry(m);
            }

            AddInfoBuilder builder = new AddInfoBuilder();
            builder.ItemAttributesChecker = checker;

            return builder.BuildAddInfos(missing, new AddOptions(), new List<ItemError>());
        }

        protected List<string> GetParentsToAdd(string path)
        {
            List<string> ret = new List<string>();

            string parent = "/";
            string[] items = path.Split(new char[] { '/' });

            // Index 0 is empty because of the leading slash, and the last segment is the item
            // itself, so only the ancestors in between are considered. For "/a/b/c.txt" these are
            // "/a" and "/a/b".
            for (int i = 1; i < items.Length - 1; i++)
            {
                parent = WorkspacePath.CombineCmPath(parent, items[i]);

                if (!NeedsParentToBeAdded(parent, ret))
                    continue;

                ret.Add(parent);
            }

            return ret;
        }

        protected bool NeedsParentToBeAdded(string directory, List<string> paths)
        {
            return
               !(paths.Contains(directory) ||
                 mServerTree.Find(directory) != null ||
                 mTreeOps.FindInChanged(directory) != null ||
                 AddIfDeleted(directory, paths));
        }

        bool AddIfDeleted(string path, List<string> paths)
        {
            // A parent that exists but is being deleted or moved in this changeset is added again
            // as a new directory so that its child has somewhere to go.
            if (!mTreeOps.IsUnderMovedSrcOrDeleted(path))
                return false;

            //Add directory if never added before in order to reconstruct the absence 
            // of the deleted file or the moved directory (moved directory that contains
            // one or more moved src). The original directory will be deleted/moved 
            // later (when the actual deletion or move operation is applied).

            paths.Add(path);
            mLog.InfoFormat(
                "The parent {0} was deleted or moved in the current changeset, so, it will be added as new item. cset mark {1}.",
                path, mCsetId);

            return true;
        }

        protected LocalItemIdSequencer GetLocalItemIdSequencer()
        {
            if (mLocalItemIdSequencer == null)
                mLocalItemIdSequencer = new LocalItemIdSequencer();

            return mLocalItemIdSequencer;
        }

        bool IsEmptyDirectory(CM.Common.Tree.TreeNode node)
        {
            if (!node.IsDirectory())
                return false;

            // A directory counts as empty when it holds only empty directories, recursively.
            if (!node.HasChildren)
                return true;

            foreach (CM.Common.Tree.TreeNode child in node.Children)
            {
                if (!IsEmptyDirectory(child))
                    return false;
            }

            return true;
        }

        bool WasAnyChangeApplied()
        {
            return mChangesToApply != 0;
        }

        bool IsChangeApplied(long pendingChanges)
        {
            return pendingChanges != mChanges.Count;
        }

        bool AreThereChangesNotTried(
            long loopsWithoutChanges, long pendingChanges)
        {
            return loopsWithoutChanges < pendingChanges;
        }

        void LogPendingChangesToProcess()
        {
            mLog.FatalFormat(
               "Can't apply changes, iterated {0} times without being able to proceed", mChanges.Count);

            foreach (Commit.Change current in mChanges)
                mLog.FatalFormat("\t{0}", current.ToString());
        }

        Stack<Commit.Change> mChanges = new Stack<Commit.Change>();
        protected ImportTreeOperations mTreeOps;
        protected ServerTree mServerTree;
        protected int mChangesToApply;
        protected string mCsetId;
        protected TreeLoader mTreeLoader;

        static readonly ILog mLog = LogManager.GetLogger("import");

        LocalItemIdSequencer mLocalItemIdSequencer;

        const int SYMLINK_FS_PROTECTION = 40960;
    }
}
