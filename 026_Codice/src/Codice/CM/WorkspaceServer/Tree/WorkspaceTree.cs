/*
 * Keeps the in-memory tree for one workspace: the workspace tree, the tree of pending changes, the
 * transformer rules and the loaded changeset id. Every access goes through a ReaderWriterLock.
 * Most internal methods take a reader or writer lock and call Initialize. Initialize reloads
 * everything from the tree and changes files whenever the stamp recorded at the last load or save
 * differs from the tree file's current stamp. Lookups then go to the node searcher, mount point
 * searcher and item finder, which are rebuilt together whenever the root node is replaced. Methods
 * named Unsafe take no lock of their own beyond what Initialize takes, and they hand out live
 * nodes. Save writes the state back and records the new stamp, so the tree it just wrote is not
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceTree
    {
        /// <summary>
        /// Sentinel kept in mLoadedChangesetId to mark the workspace. GetLoadedChangeset reports -1
        /// instead of this value, and IsGameUIWorkspace compares against it.
        /// </summary>
        private const long GAME_UI_WORKSPACE_LOADED_CHANGESET = -5L;

        /// <summary>
        /// Live root of the workspace tree. It is null after Clean or after RemoveWorkspaceItem
        /// removes the root. Replacing it requires updating or rebuilding the searchers that hold
        /// it.
        /// </summary>
        private WorkspaceTreeNode mRootNode;
        /// <summary>
        /// Root of the pending-changes tree. Null means there are no changes yet;
        /// UnsafeGetInternalChangesTree(true) creates it on demand.
        /// </summary>
        private TreeChangedNode mRootChangesNode;
        /// <summary>
        /// Current transformer rules. They are loaded with the content and replaced by both
        /// Update*TransformerRules methods. Only the changed variant marks them for Save to write
        /// to the rules file.
        /// </summary>
        private IList<ExtendedTransformerRule> mTransformerRules;
        private readonly WorkspaceInfo mWkInfo;
        private readonly string mWkTreeFilePath;
        private readonly string mChgTreeFilePath;
        /// <summary>
        /// Separator derived from the workspace client path in Initialize. mPathStrSeparator is the
        /// same character as a string, used when cleaning paths.
        /// </summary>
        private char mPathSeparator;
        private string mPathStrSeparator;
        private bool mbInitialized = false;
        /// <summary>
        /// Starts at -1. UpdateLoadedChangeset asserts it is never set back to -1, and the Game UI
        /// sentinel is stored here too.
        /// </summary>
        private long mLoadedChangesetId = -1L;
        /// <summary>
        /// The item finder, node searcher, rules finder and mount point searcher below are built as
        /// a group from the same root and rules. If one is replaced while the others are not, they
        /// point at different trees.
        /// </summary>
        private WorkspaceTreeItemFinder mItemFinder = null;
        /// <summary>
        /// Hands out local item ids for added items. It is passed to the data store on load and
        /// save, so the sequence continues across reloads.
        /// </summary>
        private readonly LocalItemIdSequencer mLocalItemIdSequencer = new LocalItemIdSequencer();
        private WorkspaceNodeSearcher mNodeSearcher = null;
        private WorkspaceTransformerRulesFinder mRulesFinder = null;
        private WorkspaceMountPointSearcher mMountPointSearcher = null;
        /// <summary>
        /// Set only by UpdateChangedTransformerRules. Cleared after Save writes the rules file, by
        /// Clean, and whenever the tree is rebuilt.
        /// </summary>
        private bool mbAreTransformerRuleBeenChanged = false;
        /// <summary>
        /// Stamp of the tree file as of the last load or save. While it is null, IsUpToDate returns
        /// false, so Initialize reloads.
        /// </summary>
        private FileStamp mTreeStamp = null;
        /// <summary>
        /// Both reads and writes wait on this lock without a timeout. Writer requests from a thread
        /// that already holds a reader lock are upgraded rather than acquired, see
        /// AcquireWriterLock.
        /// </summary>
        private ReaderWriterLock mLock = new ReaderWriterLock();

        private static readonly ILog mLog = LogManager.GetLogger("WorkspaceTree");

        /// <summary>
        /// Private so that instances come only from Build, which supplies both file paths.
        /// </summary>
        private WorkspaceTree(WorkspaceInfo wkInfo, string wkTreeFilePath, string chgTreeFilePath)
        {
            mWkInfo = wkInfo;
            mWkTreeFilePath = wkTreeFilePath;
            mChgTreeFilePath = chgTreeFilePath;
        }

        /// <summary>
        /// The tree file path comes from InitPlasticWkConfigFile and the changes file path from
        /// GetPlasticWkConfigFile. Nothing is read from disk until the first Initialize.
        /// </summary>
        internal static WorkspaceTree Build(WorkspaceInfo wkInfo)
        {
            return new WorkspaceTree(
                wkInfo,
                WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.wktree"),
                WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.changes"));
        }

        /// <summary>
        /// Returns the live root, not a clone. Changes made through it alter the tree that Save
        /// will persist.
        /// </summary>
        internal WorkspaceTreeNode UnsafeGetInternalRootNode()
        {
            Initialize();
            return mRootNode;
        }

        /// <summary>
        /// The path is cleaned here and the searcher is told it is already clean. The result is the
        /// live node, or whatever the searcher returns for a path it cannot find.
        /// </summary>
        internal WorkspaceTreeNode UnsafeGetInternalNode(string wkPath)
        {
            Initialize();
            string cleanPath = WorkspacePath.GetCleanWorkspacePath(wkPath);
            return mNodeSearcher.GetNodeForPath(cleanPath, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);
        }

        /// <summary>
        /// The path is given in repository form, so no workspace path cleaning is done before the
        /// search.
        /// </summary>
        internal WorkspaceTreeNode UnsafeGetInternalNodeFromCmPath(string cmPath)
        {
            Initialize();
            return mNodeSearcher.GetNodeForPath(cmPath, WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);
        }

        /// <summary>
        /// Returns the existing changes root when there is one. Otherwise it returns null, or, when
        /// bForceCreate is true, stores and returns a new root. The new root has an empty name, the
        /// workspace root's revision info and Normal status, so later calls get that same node.
        /// </summary>
        internal TreeChangedNode UnsafeGetInternalChangesTree(bool bForceCreate)
        {
            Initialize();

            if (mRootChangesNode != null)
                return mRootChangesNode;

            if (!bForceCreate)
                return null;

            mLog.Debug("GetChangesTree - Creating new mRootChangesNode");
            mRootChangesNode = new TreeChangedNode(
                string.Empty, mRootNode.RevInfo, Codice.CM.Common.Tree.TreeNodeStatus.Normal);
            return mRootChangesNode;
        }

        internal IList<ExtendedTransformerRule> UnsafeGetTransformerRules()
        {
            Initialize();
            return mTransformerRules;
        }

        /// <summary>
        /// Starts at the last controlled node on the path, or its original parent, and climbs
        /// through original parents, collecting every xlink node met. The list runs from the
        /// nearest xlink up to the outermost one, and is empty when none is found.
        /// </summary>
        internal List<XlinkWorkspaceTreeNode> UnsafeGetXlinksParentsOf(string path)
        {
            Initialize();

            List<XlinkWorkspaceTreeNode> result = new List<XlinkWorkspaceTreeNode>();
            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                path,
                WorkspaceNodeSearcher.SearchPathOptions.LastControlledNodeOnPath |
                WorkspaceNodeSearcher.SearchPathOptions.ReturnOriginalParent);

            while (node != null)
            {
                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                    result.Add((XlinkWorkspaceTreeNode)node);

                node = mNodeSearcher.GetOriginalParentNode(node);
            }

            return result;
        }

        /// <summary>
        /// The node must exist, since it is used without a null check. When the item id changes and
        /// the finder is not invalidated, the node is taken out of the finder before the update and
        /// added back after it. That keeps the finder's entry keyed by the new id rather than the
        /// old one.
        /// </summary>
        internal void UnsafeUpdateExistingNodeData(string path, RevisionInfo revInfo)
        {
            Initialize();

            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(path, WorkspaceNodeSearcher.SearchPathOptions.None);
            bool bItemIdChanged = !mItemFinder.IsInvalidated && !(node.RevInfo.ItemId == revInfo.ItemId);

            if (bItemIdChanged)
                mItemFinder.RemoveNode(node);

            // The revision info is routed through the shared revision info cache before being
            // stored on the node.
            WorkspaceTreeNode.Update.UpdateRevisionInfo(
                node, TreeRevisionInfoCacheFactory.Get().Add(node.RepSpec, revInfo));

            if (bItemIdChanged)
                mItemFinder.AddNode(node);
        }

        /// <summary>
        /// Delegates to the mount point searcher with a live node that the caller already holds.
        /// </summary>
        internal MountPoint UnsafeGetMountPointFromInternalNode(WorkspaceTreeNode internalWkNode)
        {
            Initialize();
            return mMountPointSearcher.GetMountPointFromNode(internalWkNode);
        }

        /// <summary>
        /// Same effect as CleanChangesTree but without taking the writer lock. It logs only when
        /// there was a changes tree to drop.
        /// </summary>
        internal void UnsafeCleanInternalChangesTree()
        {
            Initialize();

            if (mRootChangesNode == null)
                return;

            mRootChangesNode = null;
            mLog.Debug("Clean changes tree");
        }

        internal bool IsReaderLockHeld
        {
            get { return mLock.IsReaderLockHeld; }
        }

        internal void AcquireReaderLock()
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
        }

        internal void ReleaseReaderLock()
        {
            mLock.ReleaseReaderLock();
        }

        /// <summary>
        /// When the calling thread already holds a reader lock, a writer lock cannot simply be
        /// acquired, so the reader lock is upgraded and the returned cookie is kept for the later
        /// downgrade. Otherwise a plain writer lock is taken. The returned info must be passed
        /// unchanged to ReleaseWriterLock.
        /// </summary>
        internal WriterLockInfo AcquireWriterLock()
        {
            if (mLock.IsReaderLockHeld)
                return new WriterLockInfo(mLock.UpgradeToWriterLock(Timeout.Infinite), true);

            mLock.AcquireWriterLock(Timeout.Infinite);
            return new WriterLockInfo(default(LockCookie), false);
        }

        /// <summary>
        /// Undoes AcquireWriterLock in the matching way. An upgraded lock is downgraded, which
        /// gives the thread its reader lock back, while a plain writer lock is released. Releasing
        /// an upgraded lock instead of downgrading it would leave the caller without the reader
        /// lock it still expects to hold.
        /// </summary>
        internal void ReleaseWriterLock(ref WriterLockInfo lockInfo)
        {
            if (lockInfo.IsUpgradedReaderLock)
            {
                mLock.DowngradeFromWriterLock(ref lockInfo.UpgradeLockCookie);
                return;
            }

            mLock.ReleaseWriterLock();
        }

        /// <summary>
        /// Loads or reloads the tree if needed without returning anything. The reader lock is held
        /// so that Initialize takes its writer lock as an upgrade.
        /// </summary>
        internal void InitializeIfNeeded()
        {
            AcquireReaderLock();
            try
            {
                Initialize();
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Treats a null rule list and an empty one alike, returning false for both.
        /// </summary>
        internal bool HasTransformerRules()
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mTransformerRules != null && mTransformerRules.Count > 0;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the stored list. A new empty list is returned
        /// when no rules are loaded.
        /// </summary>
        internal IList<ExtendedTransformerRule> GetTransformerRules()
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                if (mTransformerRules == null)
                    return new List<ExtendedTransformerRule>();

                return new List<ExtendedTransformerRule>(mTransformerRules);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The rules finder is updated in place instead of rebuilt, so the searchers built around
        /// it see the new rules. The changed flag makes the next Save also write the rules file.
        /// </summary>
        internal void UpdateChangedTransformerRules(IList<ExtendedTransformerRule> changedRules)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();
                mTransformerRules = changedRules;
                mRulesFinder.UptdateTransfomerRules(mTransformerRules);
                mbAreTransformerRuleBeenChanged = true;
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Reports whether rules changed since the last load, rebuild or Save. Those are the points
        /// where the flag is cleared.
        /// </summary>
        internal bool AreTransformerRuleBeenChanged()
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mbAreTransformerRuleBeenChanged;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Replaces the whole tree with a single standard root node for the new repository's root
        /// revision. It drops the changes tree and takes the loaded changeset from that root. All
        /// four searchers are rebuilt because they still reference the old root; the current
        /// transformer rules are kept.
        /// </summary>
        internal void CleanWorkspaceForNewRepository(
            RepositoryInfo newRepInfo, Codice.CM.Common.Tree.TreeNode newRepRoot)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                RepositorySpec repSpec = newRepInfo.GetRepSpec();
                RevisionInfo revInfo = TreeRevisionInfoCacheFactory.Get().Add(repSpec, newRepRoot.RevInfo);

                mRootNode = WorkspaceNodeBuilder.CreateStandardNode(
                    repSpec, revInfo, null, string.Empty, newRepRoot.ItemFSProtection);
                mRootChangesNode = null;
                mLoadedChangesetId = newRepRoot.RevInfo.Changeset;

                mRulesFinder = new WorkspaceTransformerRulesFinder(mWkInfo, mTransformerRules, mPathSeparator);
                mNodeSearcher = new WorkspaceNodeSearcher(mWkInfo, mRootNode, mPathStrSeparator, mRulesFinder);
                mMountPointSearcher = new WorkspaceMountPointSearcher(mNodeSearcher);
                mItemFinder = new WorkspaceTreeItemFinder(mNodeSearcher, mRulesFinder, mMountPointSearcher);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Uses InitializeLoadedChangesetId instead of Initialize. When the tree is not loaded or
        /// is out of date, only the loaded changeset id is read from the tree file, and the tree is
        /// not built.
        /// </summary>
        internal bool IsGameUIWorkspace()
        {
            AcquireReaderLock();
            try
            {
                InitializeLoadedChangesetId();
                return mLoadedChangesetId == GAME_UI_WORKSPACE_LOADED_CHANGESET;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Marks the workspace by overwriting the loaded changeset id with the sentinel. Save then
        /// persists the sentinel as the loaded changeset.
        /// </summary>
        internal void SetAsGameUIWorkspace()
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();
                mLoadedChangesetId = GAME_UI_WORKSPACE_LOADED_CHANGESET;
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Hides the sentinel from callers. A marked workspace reports -1, the same value as the
        /// initial unloaded state.
        /// </summary>
        internal long GetLoadedChangeset()
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                if (mLoadedChangesetId == GAME_UI_WORKSPACE_LOADED_CHANGESET)
                    return -1L;

                return mLoadedChangesetId;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Also hides the sentinel. When the mount's root node is the workspace root itself,
        /// compared by reference, it returns the workspace changeset. Otherwise the mount root is
        /// read as an xlink node and that xlink's changeset is returned.
        /// </summary>
        internal long GetLoadedChangeset(MountPointWithPath mount)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                if (mLoadedChangesetId == GAME_UI_WORKSPACE_LOADED_CHANGESET)
                    return -1L;

                WorkspaceTreeNode mountRootNode = mMountPointSearcher.GetMountPointRootNode(mount);

                if ((object)mountRootNode == (object)mRootNode)
                    return mLoadedChangesetId;

                return XlinkWorkspaceTreeNode.GetXlink(mountRootNode).ChangesetId;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// -1 is rejected by assertion, so a real update never makes the id look unloaded.
        /// </summary>
        internal void UpdateLoadedChangeset(long csetId)
        {
            CmAssert.AssertTrue(csetId != -1L);

            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();
                mLoadedChangesetId = csetId;
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Same as UpdateChangedTransformerRules except that the changed flag is left alone. Save
        /// therefore writes these rules with the workspace content but does not rewrite the rules
        /// file for them.
        /// </summary>
        internal void UpdateAppliedTransformerRules(IList<ExtendedTransformerRule> rules)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();
                mTransformerRules = rules;
                mRulesFinder.UptdateTransfomerRules(mTransformerRules);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Gathers the mount points starting from the live root, while the reader lock keeps the
        /// tree from changing during the walk.
        /// </summary>
        internal IList<MountPointWithPath> GetMountPoints()
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return WorkspaceMountPointSearcher.GetWorkspaceMountPoints(mRootNode);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        internal MountPointWithPath GetMountPointFromCmPath(string cmPath)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mMountPointSearcher.GetMountPointFromCmPath(cmPath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Dropping the changes root discards every pending change node in memory. The next Save
        /// persists the empty state.
        /// </summary>
        internal void CleanChangesTree()
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();
                mRootChangesNode = null;
                mLog.Debug("Clean changes tree");
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Returns a clone, never the live node. On a case-insensitive file system, the clone's
        /// path is rebuilt from the stored node names. A request for "SRC" that finds a node stored
        /// as "src" therefore yields a clone whose path uses "src". bRecurse chooses between
        /// cloning the full subtree and the node plus its first-level children.
        /// </summary>
        internal WorkspaceTreeNode GetWorkspaceTree(string path, bool bRecurse)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                string cleanPath = WorkspacePath.GetCleanWorkspacePath(path);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cleanPath, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node == null)
                    return null;

                string nodePath = cleanPath;
                if (PathHelper.IsCaseInsensitiveFs())
                    nodePath = WorkspaceNodeOperations.GetPath(node, mWkInfo.ClientPath, mPathSeparator);

                if (bRecurse)
                    return WorkspaceNodeCloner.CloneTree(node, nodePath);

                return WorkspaceNodeCloner.GetClonedNodeWithFirstLevelChildren(node, nodePath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Unlike GetWorkspaceTree, the path is not cleaned here, so it must already be clean. The
        /// clone's path is always rebuilt from the tree.
        /// </summary>
        internal WorkspaceTreeNode GetWorkspaceTreeNode(string cleanPath)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cleanPath, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node == null)
                    return null;

                string nodePath = WorkspaceNodeOperations.GetPath(node, mWkInfo.ClientPath, mPathSeparator);
                return WorkspaceNodeCloner.CloneNode(node, nodePath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns the repository spec of the node at the path, or null when no node is found.
        /// </summary>
        internal RepositorySpec GetRepSpecForItem(string path)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                string cleanPath = WorkspacePath.GetCleanWorkspacePath(path);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cleanPath, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node == null)
                    return null;

                return node.RepSpec;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        internal WorkspaceTreeNode GetLoadedRevisionForItem(string path)
        {
            return GetLoadedRevisionForItemWithNodeCache(path, null);
        }

        /// <summary>
        /// Looks up the node by cleaned path and returns a single-node clone whose path is rebuilt
        /// from the stored names. It returns null when there is no node at the path.
        /// </summary>
        internal WorkspaceTreeNode GetLoadedRevisionForItemWithNodeCache(
            string path, WorkspaceTreeNodeCache wkNodeCache)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                string cleanPath = WorkspacePath.GetCleanWorkspacePath(path);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cleanPath, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node == null)
                    return null;

                string nodePath = WorkspaceNodeOperations.GetPath(node, mWkInfo.ClientPath, mPathSeparator);
                return WorkspaceNodeCloner.CloneNode(node, nodePath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Finds the directory node first. An empty itemName selects the directory itself;
        /// otherwise its child of that name is taken. The clone's path is the client path for the
        /// root, the cleaned dir for the directory, and dir combined with the stored child name in
        /// the other case. In that case the stored name may differ in case from itemName.
        /// </summary>
        internal WorkspaceTreeNode GetLoadedRevisionForItem(string dir, string itemName)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                WorkspaceTreeNode node = null;
                dir = WorkspacePath.GetCleanWorkspacePath(dir);
                WorkspaceTreeNode dirNode = mNodeSearcher.GetNodeForPath(
                    dir, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (dirNode == null)
                    return null;

                if (string.IsNullOrEmpty(itemName))
                    node = dirNode;
                else
                    node = WorkspaceNodeOperations.GetChild(dirNode, itemName);

                if (node == null)
                    return null;

                string nodePath = (object)node == (object)mRootNode
                    ? mWkInfo.ClientPath
                    : string.IsNullOrEmpty(itemName) ? dir : Path.Combine(dir, node.Name);

                return WorkspaceNodeCloner.CloneNode(node, nodePath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Remembers whether the item finder was invalidated before the lookup. Whatever state
        /// GetItemNode leaves it in, a finder that was invalidated beforehand is invalidated again
        /// afterwards, even if the lookup throws.
        /// </summary>
        internal WorkspaceTreeNode GetLoadedRevisionForItem(MountPointWithPath mount, object itemId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                WorkspaceTreeNode node = null;
                bool bWasInvalidated = mItemFinder.IsInvalidated;
                try
                {
                    node = mItemFinder.GetItemNode(mount, itemId);
                }
                finally
                {
                    if (bWasInvalidated)
                        mItemFinder.Invalidate();
                }

                if (node == null)
                    return null;

                string nodePath = WorkspaceNodeOperations.GetPath(node, mWkInfo.ClientPath, mPathSeparator);
                return WorkspaceNodeCloner.CloneNode(node, nodePath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The item finder does the check on the current tree.
        /// </summary>
        internal bool IsValidCmPathForItem(MountPointId mountId, string itemCmPath, object itemId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.IsValidCmPathForItem(mountId, itemCmPath, itemId);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        internal bool IsItemLoaded(MountPointWithPath mount, object itemId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.IsItemLoaded(mount, itemId);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        internal bool IsItemUnderFolder(
            MountPointWithPath mount, string itemCmPath, object itemId, object folderId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.IsItemUnderFolder(mount, itemCmPath, itemId, folderId);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        internal string GetItemCmPath(MountPointWithPath mount, object itemId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.GetItemCmPath(mount, itemId);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// HasTransformerRules takes the reader lock again from inside this one, which
        /// ReaderWriterLock allows on the same thread. The finder receives one result per id in the
        /// list.
        /// </summary>
        internal List<bool> AreItemsLoadedOnMountId(MountPointId mountId, List<object> itemIds)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.AreItemsLoaded(mountId, itemIds, HasTransformerRules());
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Same check as AreItemsLoadedOnMountId for a single item, again telling the finder
        /// whether any transformer rules are loaded.
        /// </summary>
        internal bool IsItemLoadedOnMountId(MountPointId mountId, object itemId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.IsItemLoadedOnMountId(mountId, itemId, HasTransformerRules());
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Marks the item finder as invalidated. Several methods check that state:
        /// UnsafeUpdateExistingNodeData skips its remove and re-add, and GetLoadedRevisionForItem
        /// restores it after a lookup.
        /// </summary>
        internal void InvalidateItemFinder()
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                mItemFinder.Invalidate();
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The item finder builds the returned dictionary for the given mount.
        /// </summary>
        internal Dictionary<object, object> BuildLoadedItemsCache(MountPointWithPath mount)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mItemFinder.BuildLoadedItemsCache(mount);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// A match on the workspace root's repository returns the root mount point directly.
        /// Otherwise every mount point is scanned. A second mount with the same repository raises
        /// RepositoryLoadedTwiceException naming both, and no match returns null.
        /// </summary>
        internal MountPointWithPath GetMountPointFromRep(RepositorySpec repSpec)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                if (mRootNode.RepSpec.Equals(repSpec))
                    return MountPointWithPath.BuildWorkspaceRootMountPoint(mRootNode.RepSpec);

                IList<MountPointWithPath> mountPoints = GetMountPoints();
                MountPointWithPath result = null;

                foreach (MountPointWithPath mount in mountPoints)
                {
                    if (!mount.RepSpec.Equals(repSpec))
                        continue;

                    if (result != null)
                        throw new RepositoryLoadedTwiceException(result, mount);

                    result = mount;
                }

                return result;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        internal MountPointWithPath GetMountPointFromId(MountPointId mountId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mMountPointSearcher.GetMountPointWithPath(mountId, mRootNode, HasTransformerRules());
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The root path "/" has no parent mount points, so it returns an empty list without
        /// locking or initializing.
        /// </summary>
        internal IList<MountPointWithPath> GetMountPointsParentsOfFromRootToBottom(string cmPath)
        {
            if (cmPath == "/")
                return new List<MountPointWithPath>();

            AcquireReaderLock();
            try
            {
                Initialize();
                return mMountPointSearcher.GetMountPointsParentsOfFromRootToBottom(cmPath);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Finds the last controlled node on the path. If it belongs to the workspace root's
        /// repository, the answer is the client path. Otherwise it climbs original parents to the
        /// first xlink node and returns that node's workspace path, falling back to the client path
        /// if none is found. It returns null only when no node is found at all.
        /// </summary>
        internal string GetMountPointRootPathForPath(string path)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                string cleanPath = WorkspacePath.GetCleanWorkspacePath(path);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cleanPath,
                    WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath |
                    WorkspaceNodeSearcher.SearchPathOptions.LastControlledNodeOnPath);

                if (node == null)
                    return null;

                if (node.RepSpec.Equals(mRootNode.RepSpec))
                    return mWkInfo.ClientPath;

                while (node != null)
                {
                    if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                        return WorkspaceNodeOperations.GetPath(node, mWkInfo.ClientPath, mPathSeparator);

                    node = mNodeSearcher.GetOriginalParentNode(node);
                }

                return mWkInfo.ClientPath;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Walks down from the root through as many path parts as exist in the tree. It asks the
        /// searcher for the mount-relative original path of the deepest node found, then appends
        /// the parts not found. For "/a/b/c" where only "/a/b" is in the tree, the result for
        /// "/a/b" gets "c" appended. A null from the searcher is returned as null.
        /// </summary>
        internal string GetMountPointRelativeOriginalCmPath(string cmPath)
        {
            if (cmPath == "/")
                return "/";

            cmPath = WorkspacePath.GetCleanWorkspacePath(cmPath, "/");

            AcquireReaderLock();
            try
            {
                Initialize();

                string[] pathParts = cmPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                WorkspaceTreeNode node = mRootNode;
                int index = 0;

                for (; index < pathParts.Length; index++)
                {
                    WorkspaceTreeNode child = WorkspaceNodeOperations.GetChild(node, pathParts[index]);
                    if (child == null)
                        break;

                    node = child;
                }

                string result = mNodeSearcher.GetMountPointRelativeOriginalCmPath(node);
                if (result == null)
                    return null;

                for (; index < pathParts.Length; index++)
                    result = WorkspacePath.CombineCmPath(result, pathParts[index]);

                return result;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The workspace root mount has no xlink, so null is returned for it without locking. A
        /// mount whose root node cannot be found also yields null.
        /// </summary>
        internal ClientXlink GetXlinkForMountPoint(MountPointWithPath mount)
        {
            if (mount.IsWorkspaceRoot)
                return null;

            AcquireReaderLock();
            try
            {
                Initialize();

                WorkspaceTreeNode mountRootNode = mMountPointSearcher.GetMountPointRootNode(mount);
                if (mountRootNode == null)
                    return null;

                return XlinkWorkspaceTreeNode.GetXlink(mountRootNode);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Uses the last controlled node on the path, then returns the nearest xlink found on it or
        /// its original parents. The result is null if there is none.
        /// </summary>
        internal ClientXlink GetXlinkForPath(string path)
        {
            string cleanPath = WorkspacePath.GetCleanWorkspacePath(path);

            AcquireReaderLock();
            try
            {
                Initialize();

                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cleanPath,
                    WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath |
                    WorkspaceNodeSearcher.SearchPathOptions.LastControlledNodeOnPath);

                return GetXlinkForNode(node);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Resolves the mount root node from the mount id, taking the transformer rules into
        /// account. It returns that node's xlink, or null when the node cannot be found.
        /// </summary>
        internal ClientXlink GetXlinkForMountPointId(MountPointId mountId)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                WorkspaceTreeNode mountRootNode = mMountPointSearcher.GetMountIdRootNode(
                    mountId, mRootNode, HasTransformerRules());

                if (mountRootNode == null)
                    return null;

                return XlinkWorkspaceTreeNode.GetXlink(mountRootNode);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// newNode.Name carries the full path, not just the item name. If no node exists there, a
        /// clone is created with the cleaned path as its name. If the node type differs, a clone
        /// named like the existing node replaces it and takes over its children. Otherwise the
        /// existing node is updated in place. Every case stores revision info that went through the
        /// shared cache.
        /// </summary>
        internal void UpdateNode(WorkspaceTreeNode newNode)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                string cleanPath = WorkspacePath.GetCleanWorkspacePath(newNode.Name, mPathStrSeparator);
                RevisionInfo revInfo = TreeRevisionInfoCacheFactory.Get().Add(newNode.RepSpec, newNode.RevInfo);
                WorkspaceTreeNode wkNode = mNodeSearcher.GetNodeForPath(
                    cleanPath, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (wkNode == null)
                {
                    newNode = WorkspaceNodeCloner.CloneNode(newNode, cleanPath);
                    WorkspaceTreeNode.Update.UpdateRevisionInfo(newNode, revInfo);
                    CreateNode(newNode);
                    return;
                }

                if (!IsSameNodeType(wkNode, newNode))
                {
                    newNode = WorkspaceNodeCloner.CloneNode(newNode, wkNode.Name);
                    WorkspaceTreeNode.Update.UpdateRevisionInfo(newNode, revInfo);
                    ReplaceNode(wkNode, newNode);
                    return;
                }

                // The node leaves the item finder before its data changes and rejoins after, so
                // the finder does not keep an entry for the old revision data.
                mItemFinder.RemoveNode(wkNode);

                WorkspaceTreeNode.Update.UpdateRepSpecRevisionFsProtAndLocalInfo(
                    wkNode, newNode.RepSpec, revInfo, newNode.LocalInfo, newNode.ItemFsProtection);

                // Xlink and transformed nodes carry extra data that the generic update does not
                // copy. The types already match here, so the casts on wkNode hold.
                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(newNode))
                {
                    XlinkWorkspaceTreeNode.Update.UpdateXlink(
                        (XlinkWorkspaceTreeNode)wkNode, ((XlinkWorkspaceTreeNode)newNode).Xlink);
                }

                if (TransformedWorkspaceTreeNode.IsTransformedNode(newNode))
                {
                    TransformedWorkspaceTreeNode.Update.UpdateTransformedMountId(
                        (TransformedWorkspaceTreeNode)wkNode,
                        ((TransformedWorkspaceTreeNode)newNode).TransformedMountId);
                }

                mItemFinder.AddNode(wkNode);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Counts only direct children. A missing node or one without children gives 0.
        /// </summary>
        internal long GetNumberWorkspaceRevisionsForDirectory(string directory)
        {
            AcquireReaderLock();
            try
            {
                Initialize();

                directory = WorkspacePath.GetCleanWorkspacePath(directory);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    directory, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node == null || !node.HasChildren)
                    return 0L;

                return node.ChildrenCount;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Throws ISNOT_WK when the path is not in the tree. Removing the root leaves the workspace
        /// with no root, points the searcher at null, invalidates the item finder and returns null.
        /// Any other node is first removed from the item finder, then detached from its parent and
        /// returned.
        /// </summary>
        internal WorkspaceTreeNode RemoveWorkspaceItem(string path)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                path = WorkspacePath.GetCleanWorkspacePath(path);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    path, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node == null)
                    throw new CmException("ISNOT_WK", new object[] { path });

                if (node.Parent == null)
                {
                    CmAssert.AssertTrue((object)node == (object)mRootNode);
                    mRootNode = null;
                    mNodeSearcher.UpdateRootNode(null);
                    mItemFinder.Invalidate();
                    return null;
                }

                mItemFinder.RemoveNode(node);
                WorkspaceNodeOperations.RemoveChild(node.Parent, node.Name);
                return node;
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Checks run in order. The node must be an xlink, the writable flag must match, the
        /// repository, server and repository spec must be unchanged, and the root must be the same.
        /// The new root is then checked. Only after all of that is the old GUID copied onto the new
        /// xlink and the node updated. The path is searched as an already clean path.
        /// </summary>
        internal void EditXlink(string path, RevisionInfo coRevInfo, ClientXlink newXlink)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    path, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                    throw new CmException("CANNOT_EDIT_XLINK", new object[] { path });

                XlinkWorkspaceTreeNode xlinkNode = node as XlinkWorkspaceTreeNode;

                if (!IsSameXlinkType(xlinkNode.Xlink, newXlink))
                    throw new CmException("CANNOT_EDIT_XLINK_TYPE");

                if (IsXlinkEditingRepository(xlinkNode.Xlink, newXlink))
                    throw new CmException("CANNOT_EDIT_XLINK_REPOSITORY");

                if (!IsSameXlinkRoot(xlinkNode.Xlink, newXlink))
                    throw new CmClientException("CANNOT_EDIT_XLINK_ROOT");

                CheckXlinkRoot(newXlink);

                newXlink.GUID = xlinkNode.Xlink.GUID;
                WorkspaceTreeNode.Update.UpdateRepSpecAndRevisionInfo(xlinkNode, newXlink.RepSpec, coRevInfo);
                XlinkWorkspaceTreeNode.Update.UpdateXlink(xlinkNode, newXlink);
                // The item finder is invalidated after the xlink changes.
                mItemFinder.Invalidate();
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// The node is searched by repository path. Anything that is not an xlink node, including a
        /// missing node, raises CANNOT_EDIT_XLINK. Only the xlinked changeset id and GUID are
        /// changed.
        /// </summary>
        internal void EditXlinkChangeset(string cmPath, long newCsetId, Guid newChangesetGuid)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    cmPath, WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);
                XlinkWorkspaceTreeNode xlinkNode = node as XlinkWorkspaceTreeNode;

                if (xlinkNode == null)
                    throw new CmException("CANNOT_EDIT_XLINK", new object[] { cmPath });

                XlinkWorkspaceTreeNode.Update.UpdateXlinkCset(xlinkNode, newCsetId, newChangesetGuid);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// A "/" root needs no check. Any other root is resolved through the selector solver, and
        /// the revision it returns is not used here.
        /// </summary>
        private void CheckXlinkRoot(ClientXlink xlink)
        {
            if (xlink.Root == "/")
                return;

            // Only the call's effect is wanted here; its result is ignored.
            SelectorSolver.TreeSolver.GetXlinkedRootRevision(xlink, null);
        }

        /// <summary>
        /// Fails with CANNOT_CREATE_XLINK if anything already exists at the cleaned path. The new
        /// xlink node is built with the full path as its name, and CreateNode splits that into
        /// parent path and item name.
        /// </summary>
        internal void CreateXlink(string path, ClientXlink xlink, RevisionInfo revInfo, int itemFsProtection)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                path = WorkspacePath.GetCleanWorkspacePath(path, mPathStrSeparator);
                WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(
                    path, WorkspaceNodeSearcher.SearchPathOptions.IsCleanPath);

                if (node != null)
                    throw new CmException("CANNOT_CREATE_XLINK", new object[] { path });

                RevisionInfo cachedRevInfo = TreeRevisionInfoCacheFactory.Get().Add(xlink.RepSpec, revInfo);
                CreateNode(WorkspaceNodeBuilder.CreateXlinkNode(
                    xlink.RepSpec, cachedRevInfo, null, path, itemFsProtection, xlink));
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        internal void Move(string src, string dst)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();
                // DoMove runs under the writer lock taken here, so the source and destination
                // lookups and the move happen as one step.
                DoMove(src, dst);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// The parent directory comes from addInfo.Name, and the parent node must belong to the
        /// repository being added to, which is asserted. The whole AddInfo subtree is created under
        /// it. The caller gets a clone whose path is just the added node's name, not a full path.
        /// </summary>
        internal WorkspaceTreeNode CreateTreeNodes(
            RepositoryInfo repInfo, AddInfo addInfo, long coBrId, SEID owner)
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                Initialize();

                string itemName;
                string parentPath = WorkspacePath.GetWorkspaceItemDirectory(
                    addInfo.Name, mWkInfo.ClientPath, out itemName);
                WorkspaceTreeNode parentNode = mNodeSearcher.GetNodeForPath(
                    parentPath, WorkspaceNodeSearcher.SearchPathOptions.None);

                CmAssert.AssertTrue(parentNode.RepSpec.EqualsToRepInfo(repInfo));

                WorkspaceTreeNode addedNode = CreateAddedTree(
                    repInfo.Id, coBrId, addInfo, itemName, parentNode, owner);
                return WorkspaceNodeCloner.CloneTree(addedNode, addedNode.Name);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Does nothing when the tree was never loaded, so an empty tree cannot overwrite the
        /// files. The returned stamp becomes mTreeStamp, so the next Initialize treats the file
        /// just written as up to date. The rules file is written only when rules were marked
        /// changed, and the flag is cleared after that write.
        /// </summary>
        internal void Save()
        {
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                if (!mbInitialized)
                    return;

                mTreeStamp = WorkspaceDataStore.Get().SaveWorkspaceContent(
                    mWkInfo, mWkTreeFilePath, mChgTreeFilePath, mLoadedChangesetId,
                    mRootNode, mRootChangesNode, mLocalItemIdSequencer, mTransformerRules, true);

                if (!mbAreTransformerRuleBeenChanged)
                    return;

                IList<TransformerRule> rules = new List<TransformerRule>(mTransformerRules.Count);
                foreach (ExtendedTransformerRule extendedRule in mTransformerRules)
                    rules.Add(extendedRule.Rule);

                WorkspaceDataStore.Get().SaveTransformerRules(mWkInfo, rules);
                mbAreTransformerRuleBeenChanged = false;
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Disposes the root and drops every searcher and the rules. Clearing mbInitialized makes
        /// the next Initialize reload from disk. The stamp and loaded changeset id are left as they
        /// were.
        /// </summary>
        internal void Clean()
        {
            mLog.DebugFormat("Clean() WkId {0}", mWkInfo.Id);

            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                mbInitialized = false;

                if (mRootNode != null)
                    mRootNode.Dispose();

                mRootNode = null;
                mRootChangesNode = null;
                mItemFinder = null;
                mNodeSearcher = null;
                mMountPointSearcher = null;
                mRulesFinder = null;
                mTransformerRules = null;
                mbAreTransformerRuleBeenChanged = false;
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Returns the live sequencer shared with Save, not a copy.
        /// </summary>
        internal LocalItemIdSequencer GetInternalLocalItemIdSquencer()
        {
            AcquireReaderLock();
            try
            {
                Initialize();
                return mLocalItemIdSequencer;
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Depth-first. Each node is created before its children, and each child takes its own name
        /// from its AddInfo. Only the top node is returned; the children are reachable through it.
        /// </summary>
        private WorkspaceTreeNode CreateAddedTree(
            RepId repId, long coBrId, AddInfo addInfo, string name,
            WorkspaceTreeNode parentNode, SEID owner)
        {
            WorkspaceTreeNode node = CreateAddedNode(repId, coBrId, addInfo, name, parentNode, owner);

            if (addInfo.Children == null || addInfo.Children.Count == 0)
                return node;

            foreach (AddInfo child in addInfo.Children)
                CreateAddedTree(repId, coBrId, child, child.Name, node, owner);

            return node;
        }

        /// <summary>
        /// When AddInfo already carries revision info, that object is reused but its repository,
        /// branch and owner are overwritten. A null owner falls back to the current user's id.
        /// Otherwise new local revision info is built with the next local item id. The node is then
        /// attached and indexed, and the revision info is written back into AddInfo so the caller
        /// sees what was used.
        /// </summary>
        private WorkspaceTreeNode CreateAddedNode(
            RepId repId, long coBrId, AddInfo addInfo, string name,
            WorkspaceTreeNode parentNode, SEID owner)
        {
            RevisionInfo revInfo = addInfo.RevInfo != null
                ? addInfo.RevInfo
                : LocalRevisionInfoBuilder.BuildLocalAddRevisionInfo(
                    repId, coBrId, mLocalItemIdSequencer.GeItemId(), addInfo.InitialRevisionType, owner);

            WorkspaceTreeNode node = new WorkspaceTreeNode(
                parentNode.RepSpec, revInfo, null, name, addInfo.ItemFSProtection,
                WorkspaceTreeNode.NO_FILE_INDEX);

            if (addInfo.RevInfo != null)
            {
                node.RevInfo.RepId = repId;
                node.RevInfo.BranchId = coBrId;
                node.RevInfo.Owner = owner != null ? owner : UserInfo.Get().GetCurrentSEID();
            }

            WorkspaceNodeOperations.AddChild(parentNode, node);
            mItemFinder.AddNode(node);
            addInfo.RevInfo = node.RevInfo;
            return node;
        }

        /// <summary>
        /// Only the writable flag decides whether two xlinks are the same type.
        /// </summary>
        private bool IsSameXlinkType(ClientXlink clientXlink, ClientXlink newXlink)
        {
            return clientXlink.Writable == newXlink.Writable;
        }

        private static bool IsSameXlinkRoot(ClientXlink clientXlink, ClientXlink newXlink)
        {
            return clientXlink.Root == newXlink.Root;
        }

        /// <summary>
        /// Any change in relative repository, relative server or repository spec counts as editing
        /// the repository, which EditXlink refuses.
        /// </summary>
        private bool IsXlinkEditingRepository(ClientXlink clientXlink, ClientXlink newXlink)
        {
            if (clientXlink.RelativeRepository != newXlink.RelativeRepository)
                return true;

            if (clientXlink.RelativeServer != newXlink.RelativeServer)
                return true;

            return !clientXlink.RepSpec.Equals(newXlink.RepSpec);
        }

        /// <summary>
        /// Resolves the source parent and child and the destination parent, throwing ISNOT_WK for
        /// each one missing. An existing destination item raises ITEM_EXISTS, reported as a
        /// repository path. The exception is a rename inside the same parent where the names match
        /// case-insensitively, such as "Foo" to "foo". The source node itself is moved, and is
        /// returned.
        /// </summary>
        private WorkspaceTreeNode DoMove(string srcPath, string dstPath)
        {
            string srcItemName;
            string srcParentPath = WorkspacePath.GetWorkspaceItemDirectory(
                srcPath, mWkInfo.ClientPath, out srcItemName);

            string dstItemName;
            string dstParentPath = WorkspacePath.GetWorkspaceItemDirectory(
                dstPath, mWkInfo.ClientPath, out dstItemName);

            WorkspaceTreeNode srcParentNode = mNodeSearcher.GetNodeForPath(
                srcParentPath, WorkspaceNodeSearcher.SearchPathOptions.None);

            if (srcParentNode == null)
                throw new CmException("ISNOT_WK", new object[] { srcParentPath });

            WorkspaceTreeNode srcNode = WorkspaceNodeOperations.GetChild(srcParentNode, srcItemName);

            if (srcNode == null)
                throw new CmException("ISNOT_WK", new object[] { srcPath });

            WorkspaceTreeNode dstParentNode = mNodeSearcher.GetNodeForPath(
                dstParentPath, WorkspaceNodeSearcher.SearchPathOptions.None);

            if (dstParentNode == null)
                throw new CmException("ISNOT_WK", new object[] { dstParentPath });

            WorkspaceTreeNode dstNode = WorkspaceNodeOperations.GetChild(dstParentNode, dstItemName);

            if (dstNode != null && !IsCaseSensitiveRename(srcParentNode, dstParentNode, srcItemName, dstItemName))
            {
                throw new CmException(
                    "ITEM_EXISTS",
                    new object[] { WorkspacePath.ClientToCM(dstPath, mWkInfo.ClientPath) });
            }

            WorkspaceNodeOperations.Move(srcNode, dstParentNode, dstItemName);
            return srcNode;
        }

        /// <summary>
        /// True only when both names are in the same parent node and PathHelper treats them as the
        /// same name on a case-insensitive file system.
        /// </summary>
        private bool IsCaseSensitiveRename(
            WorkspaceTreeNode srcParentNode, WorkspaceTreeNode dstParentNode,
            string srcItemName, string dstItemName)
        {
            if ((object)srcParentNode != (object)dstParentNode)
                return false;

            return PathHelper.IsCaseInsensitiveFsSameName(srcItemName, dstItemName);
        }

        /// <summary>
        /// A cheaper variant of Initialize that only reads the loaded changeset id. It does not
        /// build the tree or set mbInitialized. The first check runs without the writer lock. After
        /// taking the lock, the check is repeated only when the lock came from an upgrade.
        /// </summary>
        private void InitializeLoadedChangesetId()
        {
            if (mbInitialized && IsUpToDate())
                return;

            mLog.DebugFormat(
                "InitializeLoadedChangesetId - Going to load changeset for workspace {0}", mWkInfo.Id);

            int startTime = Environment.TickCount;
            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                if (lockInfo.IsUpgradedReaderLock && mbInitialized && IsUpToDate())
                    return;

                // The tree file was deleted while loaded. If the workspace file still exists,
                // nothing changes. Otherwise everything is cleaned and WK_DOESNT_EXIST is thrown,
                // after which the next call reloads from scratch.
                if (mbInitialized && !File.Exists(mWkTreeFilePath))
                {
                    if (WorkspaceDataStore.Get().ExistWorkspaceFile(mWkInfo))
                        return;

                    Clean();
                    throw new CmException("WK_DOESNT_EXIST", new object[] { mWkInfo.ClientPath });
                }

                mLoadedChangesetId = WorkspaceDataStore.Get().GetLoadedChangesetId(mWkInfo, mWkTreeFilePath);
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
                mLog.DebugFormat(
                    "InitializeLoadedChangesetId {0} ms. WkId {1}",
                    Environment.TickCount - startTime, mWkInfo.Id);
            }
        }

        /// <summary>
        /// Called at the top of nearly every operation. It returns at once when loaded and the tree
        /// file's stamp still matches. Otherwise it takes the writer lock, upgrading a held reader
        /// lock, and repeats the check when it upgraded. It then handles a tree file that vanished
        /// while loaded, sets the path separators, requires the workspace file to exist and
        /// rebuilds the tree.
        /// </summary>
        private void Initialize()
        {
            if (mbInitialized && IsUpToDate())
                return;

            WriterLockInfo lockInfo = AcquireWriterLock();
            try
            {
                if (lockInfo.IsUpgradedReaderLock && mbInitialized && IsUpToDate())
                    return;

                if (mbInitialized && !File.Exists(mWkTreeFilePath))
                {
                    if (WorkspaceDataStore.Get().ExistWorkspaceFile(mWkInfo))
                        return;

                    // Clean takes the writer lock again on the same thread, which ReaderWriterLock
                    // allows while this method holds it.
                    Clean();
                    throw new CmException("WK_DOESNT_EXIST", new object[] { mWkInfo.ClientPath });
                }

                mLog.Debug("Initialize - Going to load tree");

                // Separators must be set before BuildTree, because the rules finder and node
                // searcher are built from them.
                mPathSeparator = WorkspacePath.GetDirectorySeparator(mWkInfo.ClientPath);
                mPathStrSeparator = mPathSeparator.ToString();

                if (!WorkspaceDataStore.Get().ExistWorkspaceFile(mWkInfo))
                    throw new CmException("WK_DOESNT_EXIST", new object[] { mWkInfo.ClientPath });

                BuildTree();

                mLog.DebugFormat("Initialize - tree timestamp is {0}", mTreeStamp.ToString());
            }
            finally
            {
                ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// With no recorded stamp the tree always counts as stale. Otherwise it compares the
        /// recorded stamp with a new stamp of the tree file.
        /// </summary>
        private bool IsUpToDate()
        {
            if (mTreeStamp == null)
                return false;

            return mTreeStamp.Equals(new FileStamp(mWkTreeFilePath));
        }

        /// <summary>
        /// The stamp is taken before the content is read. If the file changes during the read, the
        /// stored stamp belongs to the older file and IsUpToDate reports stale on the next call.
        /// Missing content, or content without a workspace tree, leads to a new empty tree instead.
        /// </summary>
        private void BuildTree()
        {
            FileStamp lastStamp = new FileStamp(mWkTreeFilePath);
            WorkspaceContent content = WorkspaceDataStore.Get().GetWorkspaceContent(
                mWkInfo, mWkTreeFilePath, mChgTreeFilePath, mLocalItemIdSequencer,
                TreeRevisionInfoCacheFactory.Get());

            if (content == null || content.WkTree == null)
            {
                BuildEmptyTree();
                return;
            }

            BuildTreeFromContent(content, lastStamp);
        }

        /// <summary>
        /// Takes the root, loaded changeset, changes tree and rules from the loaded content. The
        /// rules finder is built before the other searchers, which take it as input. mbInitialized
        /// and the stamp are set only after every field is in place.
        /// </summary>
        private void BuildTreeFromContent(WorkspaceContent content, FileStamp lastStamp)
        {
            int startTime = Environment.TickCount;
            mLog.DebugFormat("BuildTree for workspace {0}", mWkInfo.Id);

            try
            {
                mRootNode = content.WkTree;
                mLoadedChangesetId = content.LoadedChangesetId;
                mRootChangesNode = content.ChgTree;
                mTransformerRules = content.TransformerRules;
                mRulesFinder = new WorkspaceTransformerRulesFinder(mWkInfo, mTransformerRules, mPathSeparator);
                BuildWorkspaceSearchersBasedOnRootNode(mRootNode);
                mbInitialized = true;
                mTreeStamp = lastStamp;
                mbAreTransformerRuleBeenChanged = false;
            }
            finally
            {
                mLog.DebugFormat(
                    "BuildTree {0} ms. WkId {1}", Environment.TickCount - startTime, mWkInfo.Id);
            }
        }

        /// <summary>
        /// The searchers are first built on a null root, then SecureTreeCreation builds them again
        /// on the new root.
        /// </summary>
        private void BuildEmptyTree()
        {
            BuildWorkspaceSearchersBasedOnRootNode(null);
            SecureTreeCreation();
        }

        /// <summary>
        /// Uses the changeset-zero root for the workspace selector as the tree, marks the tree
        /// loaded and saves it at once. Saving writes the files and records the stamp that later
        /// IsUpToDate checks compare against.
        /// </summary>
        private void SecureTreeCreation()
        {
            mRootNode = SelectorHandler.Get().GetCsetZeroRootForSelector(
                SelectorHandler.Get().GetSelector(mWkInfo, true));
            mLoadedChangesetId = mRootNode.RevInfo.Changeset;
            mRulesFinder = new WorkspaceTransformerRulesFinder(mWkInfo, mTransformerRules, mPathSeparator);
            BuildWorkspaceSearchersBasedOnRootNode(mRootNode);
            mbInitialized = true;
            mbAreTransformerRuleBeenChanged = false;
            Save();
        }

        /// <summary>
        /// The node searcher is built first because the mount point searcher and item finder both
        /// take it. All three share the current rules finder.
        /// </summary>
        private void BuildWorkspaceSearchersBasedOnRootNode(WorkspaceTreeNode rootNode)
        {
            mNodeSearcher = new WorkspaceNodeSearcher(mWkInfo, rootNode, mPathStrSeparator, mRulesFinder);
            mMountPointSearcher = new WorkspaceMountPointSearcher(mNodeSearcher);
            mItemFinder = new WorkspaceTreeItemFinder(mNodeSearcher, mRulesFinder, mMountPointSearcher);
        }

        /// <summary>
        /// On entry the node's Name is the full path, and it is replaced here with the item name. A
        /// path equal to the client path makes the node the new root. Otherwise the parent must
        /// already exist, or ISNOT_WK is thrown, and the node is added to it and to the item
        /// finder.
        /// </summary>
        private WorkspaceTreeNode CreateNode(WorkspaceTreeNode newNode)
        {
            string fullPath = newNode.Name;
            string itemName;
            string parentPath = WorkspacePath.GetWorkspaceItemDirectory(
                fullPath, mWkInfo.ClientPath, out itemName);

            WorkspaceTreeNode.Raw.SetName(newNode, itemName);

            if (PathHelper.IsSamePath(fullPath, mWkInfo.ClientPath))
            {
                mRootNode = newNode;
                mNodeSearcher.UpdateRootNode(newNode);
                mItemFinder.AddNode(newNode);
                return newNode;
            }

            WorkspaceTreeNode parentNode = mNodeSearcher.GetNodeForPath(
                parentPath, WorkspaceNodeSearcher.SearchPathOptions.None);

            if (parentNode == null)
                throw new CmException("ISNOT_WK", new object[] { parentPath });

            WorkspaceNodeOperations.AddChild(parentNode, newNode);
            mItemFinder.AddNode(newNode);
            return newNode;
        }

        /// <summary>
        /// Compares exact runtime types, so an xlink node and a plain node never count as the same
        /// type.
        /// </summary>
        private bool IsSameNodeType(WorkspaceTreeNode wkNode, WorkspaceTreeNode newNode)
        {
            return wkNode.GetType() == newNode.GetType();
        }

        /// <summary>
        /// Children move to the new node first. A replaced root updates the searcher's root and
        /// invalidates the item finder. Any other node leaves the finder, is swapped in its parent
        /// and the new node joins the finder.
        /// </summary>
        private void ReplaceNode(WorkspaceTreeNode wkNode, WorkspaceTreeNode newNode)
        {
            WorkspaceNodeOperations.MoveChildren(wkNode, newNode);

            if ((object)wkNode == (object)mRootNode)
            {
                mRootNode = newNode;
                mNodeSearcher.UpdateRootNode(mRootNode);
                mItemFinder.Invalidate();
                return;
            }

            mItemFinder.RemoveNode(wkNode);
            WorkspaceNodeOperations.ReplaceChild(wkNode, newNode);
            mItemFinder.AddNode(newNode);
        }

        /// <summary>
        /// The node itself counts, so an xlink node returns its own xlink. A null node, or a chain
        /// with no xlink, yields null.
        /// </summary>
        private ClientXlink GetXlinkForNode(WorkspaceTreeNode node)
        {
            while (node != null)
            {
                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                    return ((XlinkWorkspaceTreeNode)node).Xlink;

                node = mNodeSearcher.GetOriginalParentNode(node);
            }

            return null;
        }

        /// <summary>
        /// Carries what ReleaseWriterLock needs to undo AcquireWriterLock. The cookie is a mutable
        /// field because DowngradeFromWriterLock takes it by reference, so the struct must be
        /// passed by ref too.
        /// </summary>
        internal struct WriterLockInfo
        {
            internal readonly bool IsUpgradedReaderLock;
            internal LockCookie UpgradeLockCookie;

            internal WriterLockInfo(LockCookie upgradeLockCookie, bool bIsUpgradedReaderLock)
            {
                UpgradeLockCookie = upgradeLockCookie;
                IsUpgradedReaderLock = bIsUpgradedReaderLock;
            }
        }
    }
}
