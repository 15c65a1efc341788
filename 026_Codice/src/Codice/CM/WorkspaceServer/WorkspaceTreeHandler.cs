/*
 * Answers workspace queries about repositories, mount points, xlinks, loaded changesets, checkout
 * branches, node status and item paths. Each query finds the workspace for a path, or takes it as
 * given, then fetches that workspace's tree from WorkspaceTreeCache. It then delegates to the
 * tree, to a fresh WorkspaceTreeOperations, or to the selector and branch solvers. Methods that
 * read the tree's internal nodes themselves hold the tree's reader lock and release it in finally;
 * UpdateCheckoutBranch holds the writer lock instead. Client paths are turned into CM paths
 * relative to the workspace's client path before lookups by CM path.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.WorkspaceServer.Tree;
using Codice.CM.WorkspaceServer;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;
using GluonPath = Codice.Client.Common.WorkspacePath;
using Codice.Utils;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// One object implements the tree handler and the item, mount, loaded changeset and node finder
    /// interfaces. It keeps no per-workspace state of its own: everything it reads or changes lives
    /// in the tree that WorkspaceTreeCache returns for each WorkspaceInfo.
    /// </summary>
    public class WorkspaceTreeHandler : IWorkspaceTreeHandler,
                                        IWorkspaceItemFinder,
                                        IWorkspaceMountFinder,
                                        IWorkspaceLoadedChangesetFinder,
                                        IWorkspaceWkNodeFinder
    {
        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance on every
        /// later call.
        /// </summary>
        public static WorkspaceTreeHandler Get()
        {
            if (mInstance == null)
                mInstance = new WorkspaceTreeHandler();

            return mInstance;
        }

        /// <summary>
        /// Resolves the repository in two stages. First it uses the repository spec the loaded tree
        /// records for the item. If the tree has none, it asks the workspace selector which
        /// repository would load the path. The result is null when the path is in no workspace,
        /// when there is no selector, or when neither stage yields a repository.
        /// </summary>
        public RepositoryInfo GetRepositoryFromPath(string path)
        {
            // The path is cleaned once here so that the workspace lookup and the tree lookup both
            // receive the same form of it.
            path = Codice.Client.Common.WorkspacePath.GetCleanWorkspacePath(path);

            WorkspaceInfo wkInfo =
                    WorkspaceCache.Get().FindWorkspaceForPath(path);

            if (wkInfo == null)
                return null;

            CmAssert.AssertForEmptyString(wkInfo.ClientPath);

            RepositorySpec repSpec =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetRepSpecForItem(path);

            // With bFailOnError false, a CmException from resolving the spec becomes null. A spec
            // found in the tree therefore returns its repository or null, and never falls through
            // to the selector stage.
            if (repSpec != null)
                return GetRepInfo(repSpec, false);

            //okay, not on wk, lets see if selector can handle it
            WorkspaceSelector brSelector =
                SelectorHandler.Get().GetSelector(wkInfo, true);

            if (brSelector == null)
                return null;

            // The solver is built with a null second argument and no flags, and is used here only
            // to map one CM path to its target repository.
            SelectorSolver resolver = new SelectorSolver(brSelector, null, SelectorFlags.None);

            // The selector works on CM paths, so the client path is converted relative to
            // wkInfo.ClientPath before asking it.
            string cmPath = GluonPath.ClientToCM(path, wkInfo.ClientPath);

            RepositoryInfo repInfo = resolver.GetTargetRepInfo(cmPath);

            if (repInfo != null)
                return repInfo;

            mLog.DebugFormat("{0} can't be loaded with current selector", path);
            return null;
        }

        /// <summary>
        /// Unlike GetRepositoryFromPath, the path is not passed through GetCleanWorkspacePath
        /// before the workspace lookup. The result is null when the path is in no workspace.
        /// </summary>
        public MountPointWithPath GetMountPointFromPath(string path)
        {
            CmAssert.CheckForEmptyStringParam(path);

            WorkspaceInfo wkInfo =
                WorkspaceCache.Get().FindWorkspaceForPath(path);

            if (wkInfo == null)
                return null;

            return GetMountPointFromCmPath(wkInfo,
                GluonPath.ClientToCM(path, wkInfo.ClientPath));
        }

        /// <summary>
        /// Returns null when the cache has no tree for the workspace; otherwise the tree picks the
        /// mount point that holds the CM path.
        /// </summary>
        public MountPointWithPath GetMountPointFromCmPath(
            WorkspaceInfo wkInfo, string cmPath)
        {
            CmAssert.CheckForNullParam(wkInfo);
            CmAssert.CheckForEmptyStringParam(cmPath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            if (wkTree == null)
                return null;

            return wkTree.GetMountPointFromCmPath(cmPath);
        }

        /// <summary>
        /// GetWorkspaceStatus reads its second entry from this method.
        /// </summary>
        public long GetLoadedChangeset(WorkspaceInfo wkInfo)
        {
            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetLoadedChangeset();
        }

        /// <summary>
        /// Per-mount variant that reports -1 when the workspace has no tree.
        /// </summary>
        public long GetLoadedChangeset(
            WorkspaceInfo wkInfo,  MountPointWithPath mount)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            if (wkTree == null)
                return -1;

            return wkTree.GetLoadedChangeset(mount);
        }

        /// <summary>
        /// Unwraps the repository into its spec and defers to the spec overload, so both overloads
        /// share the same failure behaviour.
        /// </summary>
        public MountPointWithPath GetMountPointFromRep(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo)
        {
            CmAssert.CheckForNullParam(repInfo);

            return GetMountPointFromRep(wkInfo, repInfo.GetRepSpec());
        }

        /// <summary>
        /// Never returns null. A missing tree and a repository with no mount in the tree both end
        /// in a CmException "ISNOT_WK", with the client path in the first case and the spec in the
        /// second.
        /// </summary>
        public MountPointWithPath GetMountPointFromRep(
            WorkspaceInfo wkInfo, RepositorySpec repSpec)
        {
            CmAssert.CheckForNullParams(wkInfo, repSpec);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                throw new CmException("ISNOT_WK", wkInfo.ClientPath);

            MountPointWithPath result = wkTree.GetMountPointFromRep(repSpec);

            if (result == null)
                throw new CmException("ISNOT_WK", repSpec);

            return result;
        }

        /// <summary>
        /// A missing tree always throws. When the id matches no mount, bFailIfDoesntExist chooses
        /// between throwing and returning null.
        /// </summary>
        public MountPointWithPath GetMountPointFromId(
            WorkspaceInfo wkInfo, MountPointId mountId, bool bFailIfDoesntExist)
        {
            CmAssert.CheckForNullParam(wkInfo);
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                throw new CmException("ISNOT_WK", wkInfo.ClientPath);

            MountPointWithPath result = wkTree.GetMountPointFromId(mountId);

            if (result == null && bFailIfDoesntExist)
                throw new CmException("ISNOT_WK", mountId);

            return result;
        }

        /// <summary>
        /// Reports true when a changes tree exists. The Unsafe accessor is only called while the
        /// reader lock is held, and finally releases the lock even if the accessor throws.
        /// </summary>
        public bool HasChanges(WorkspaceInfo wkInfo)
        {
            CmAssert.CheckForNullParams(wkInfo);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();

            try
            {
                return wkTree.UnsafeGetInternalChangesTree(false) != null;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// A path outside every workspace yields a null wkInfo, which the overload below turns into
        /// a null result.
        /// </summary>
        public ClientXlink GetXlinkForPath(string wkPath)
        {
            WorkspaceInfo wkInfo =
                    WorkspaceCache.Get().FindWorkspaceForPath(wkPath);

            return GetXlinkForPath(wkInfo, wkPath);
        }

        public ClientXlink GetXlinkForPath(WorkspaceInfo wkInfo, string wkPath)
        {
            if (wkInfo == null)
                return null;

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetXlinkForPath(wkPath);
        }

        /// <summary>
        /// Follows the same null-workspace rule as GetXlinkForPath, but is keyed by mount id
        /// instead of path.
        /// </summary>
        public ClientXlink GetXlinkForMountPointId(WorkspaceInfo wkInfo, MountPointId mountId)
        {
            if (wkInfo == null)
                return null;

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetXlinkForMountPointId(mountId);
        }

        public string GetMountPointRootPathFromPath(WorkspaceInfo wkInfo, string wkPath)
        {
            CmAssert.CheckForNullParam(wkInfo);

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetMountPointRootPathForPath(wkPath);
        }

        /// <summary>
        /// FindXlinks calls the same tree method to build the RelativePath of each xlink it
        /// collects.
        /// </summary>
        public string GetMountPointRelativeOriginalCmPath(WorkspaceInfo wkInfo, string cmPath)
        {
            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).
                GetMountPointRelativeOriginalCmPath(cmPath);
        }

        public IList<MountPointWithPath> GetMountPointsParentsOfFromRootToBottom(
            WorkspaceInfo wkInfo, string cmPath)
        {
            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).
                GetMountPointsParentsOfFromRootToBottom(cmPath);
        }

        /// <summary>
        /// No Save follows here, unlike SetAsGameUIWorkspace; SaveTree is the public way to persist
        /// the tree afterwards.
        /// </summary>
        public void UpdateLoadedChangeset(WorkspaceInfo wkInfo, long csetId)
        {
            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UpdateLoadedChangeset(csetId);
        }

        /// <summary>
        /// The flag is written to storage in the same call, by the Save right after it is set.
        /// </summary>
        public void SetAsGameUIWorkspace(WorkspaceInfo wkInfo)
        {
            WorkspaceTree gameTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            gameTree.SetAsGameUIWorkspace();
            gameTree.Save();
        }

        public bool IsGameUIWorkspace(WorkspaceInfo wkInfo)
        {
            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).IsGameUIWorkspace();
        }

        public void UpdateAppliedTransformerRules(
            WorkspaceInfo wkInfo, IList<ExtendedTransformerRule> rules)
        {
            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UpdateAppliedTransformerRules(rules);
        }

        public void CleanWorkspaceForNewRepository(
            WorkspaceInfo wkInfo, RepositoryInfo newRepInfo, TreeNode newRepRoot)
        {
            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).CleanWorkspaceForNewRepository(
                newRepInfo, newRepRoot);
        }

        /// <summary>
        /// Resolves many client paths at once and keeps the input order, with null for paths that
        /// resolve nowhere. Above LIMIT_TO_RESOLVE_WKREVS_IN_BLOCK paths, a
        /// WorkspaceNodeFromPathResolver built over the internal root node answers in bulk under
        /// the reader lock. Paths it misses, and every path of a smaller batch, fall back to the
        /// single-path lookup.
        /// </summary>
        public WorkspaceTreeNode[] WkGetWorkspaceTreeNodes(string[] paths)
        {
            WorkspaceTreeNode[] result = new WorkspaceTreeNode[paths.Length];
            WorkspaceTree wkTree = null;

            try
            {
                WorkspaceNodeFromPathResolver resolver = null;
                // With the limit at 20000, a batch of 20001 paths uses the block resolver, while a
                // batch of 20000 goes path by path through WkGetWorkspaceTreeNode.
                if (paths.Length > LIMIT_TO_RESOLVE_WKREVS_IN_BLOCK)
                {
                    // The workspace of the first path is used for the whole batch, so a large
                    // batch is expected to lie in a single workspace.
                    WorkspaceInfo wkInfo =
                        WorkspaceCache.Get().FindWorkspaceForPath(paths[0]);

                    wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

                    // The lock is held from here until finally. It covers building the resolver
                    // and every lookup in the loop, because the resolver reads the internal root
                    // node.
                    wkTree.AcquireReaderLock();

                    resolver = new WorkspaceNodeFromPathResolver(
                        wkTree.UnsafeGetInternalRootNode(),
                        wkInfo.ClientPath,
                        paths);
                }

                for (int i = 0; i < result.Length; i++)
                {
                    if (resolver != null)
                        result[i] = resolver.GetWkTreeNode(paths[i]);

                    // Runs when the block resolver was not built or returned null for this path;
                    // each fallback does its own workspace lookup.
                    if (result[i] == null)
                        result[i] = WkGetWorkspaceTreeNode(paths[i]);
                }
            }
            finally
            {
                // wkTree stays null for small batches, so the lock is released only when it was
                // actually taken.
                if (wkTree != null)
                    wkTree.ReleaseReaderLock();
            }
            return result;
        }

        /// <summary>
        /// Cleans the path, finds its workspace and asks that workspace's tree for the node; the
        /// result is null when the path lies in no workspace.
        /// </summary>
        public WorkspaceTreeNode WkGetWorkspaceTreeNode(string path)
        {
            CmAssert.CheckForEmptyStringParam(path);

            path = Codice.Client.Common.WorkspacePath.GetCleanWorkspacePath(path);

            WorkspaceInfo wkInfo =
                WorkspaceCache.Get().FindWorkspaceForPath(path);

            if (wkInfo == null)
                return null;

            CmAssert.AssertForEmptyString(wkInfo.ClientPath);

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetWorkspaceTreeNode(path);
        }

        /// <summary>
        /// Writes the node straight into the tree. UpdateNodeInWorkspaceTreeAndChangedTree instead
        /// goes through WorkspaceTreeOperations.LoadOnWk.
        /// </summary>
        public void UpdateNode(WorkspaceInfo wkInfo, WorkspaceTreeNode wkNode)
        {
            CmAssert.CheckForNullParams(wkNode, wkInfo);

            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UpdateNode(wkNode);
        }

        public void UpdateNodeInWorkspaceTreeAndChangedTree(
            WorkspaceInfo wkInfo, WorkspaceTreeNode wkNode)
        {
            CmAssert.CheckForNullParams(wkNode, wkInfo);

            // A new WorkspaceTreeOperations is built from wkInfo for each call and is not kept
            // after it.
            WorkspaceTreeOperations ops = new WorkspaceTreeOperations(wkInfo);

            ops.LoadOnWk(wkNode);
        }

        public void UpdateFsProtectionInWorkspaceTreeAndChangedTree(
            WorkspaceInfo wkInfo, string path, int fsProtection)
        {
            CmAssert.CheckForNullParams(wkInfo);
            CmAssert.CheckForEmptyStringParam(path);

            WorkspaceTreeOperations ops = new WorkspaceTreeOperations(wkInfo);

            ops.UpdateFsProtectionOnWk(path, fsProtection);
        }

        /// <summary>
        /// No parameter checks are made here; both paths go unchanged to
        /// MoveWithoutCreatingChangesOnWk.
        /// </summary>
        public void Move(WorkspaceInfo wkInfo, string oldPath, string newPath)
        {
            WorkspaceTreeOperations ops = new WorkspaceTreeOperations(wkInfo);
            ops.MoveWithoutCreatingChangesOnWk(oldPath, newPath);
        }

        /// <summary>
        /// Returns the node for a cleaned client path without recursion, or null when the path is
        /// in no workspace.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTree(string path)
        {
            CmAssert.CheckForEmptyStringParam(path);

            path = Codice.Client.Common.WorkspacePath.GetCleanWorkspacePath(path);

            WorkspaceInfo wkInfo =
                WorkspaceCache.Get().FindWorkspaceForPath(path);

            if (wkInfo == null)
            {
                return null;
            }

            return GetWorkspaceTree(wkInfo, path, false);
        }

        /// <summary>
        /// bRecurse is passed straight to the tree; GetItemLastPath calls the tree's method with
        /// true on the client root.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTree(WorkspaceInfo wkInfo, string path, bool bRecurse)
        {
            CmAssert.CheckForNullParams(path, wkInfo);

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetWorkspaceTree(path, bRecurse);
        }

        /// <summary>
        /// Exposes the tree's reader lock for callers of the Unsafe methods below. Each acquire has
        /// to be matched by ReleaseReaderLock on the same workspace, as the methods of this class
        /// do with try/finally.
        /// </summary>
        public void AcquireReaderLock(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).AcquireReaderLock();
        }

        /// <summary>
        /// Takes no lock itself; this class calls its tree's Unsafe accessors only between
        /// AcquireReaderLock and ReleaseReaderLock.
        /// </summary>
        public WorkspaceTreeNode UnsafeGetInternalNodeFromCmPath(
            WorkspaceInfo wkInfo, string cmPath)
        {
            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UnsafeGetInternalNodeFromCmPath(cmPath);
        }

        public TreeChangedNode UnsafeGetInternalChangesTree(WorkspaceInfo wkInfo)
        {
            CmAssert.CheckForNullParams(wkInfo);

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UnsafeGetInternalChangesTree(false);
        }

        /// <summary>
        /// Converts the client path with CmPathFromWorkspacePath before the lookup; only wkInfo is
        /// checked for null.
        /// </summary>
        public WorkspaceTreeNode UnsafeGetInternalWorkspaceTreeNode(
            WorkspaceInfo wkInfo, string path)
        {
            CmAssert.CheckForNullParams(wkInfo);

            string cmPath = Codice.Client.Common.WorkspacePath.CmPathFromWorkspacePath(
                path, wkInfo.ClientPath);

            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UnsafeGetInternalNodeFromCmPath(cmPath);
        }

        public void ReleaseReaderLock(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).ReleaseReaderLock();
        }

        /// <summary>
        /// Clones the changes tree while the reader lock is held, so the caller can walk the copy
        /// after the lock is released. The result is null when there are no changes.
        /// </summary>
        public TreeChangedNode GetChangesTree(WorkspaceInfo wkInfo)
        {
            CmAssert.CheckForNullParams(wkInfo);

            WorkspaceTree wkTree =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();

            try
            {
                TreeChangedNode changedInternal = wkTree.UnsafeGetInternalChangesTree(false);

                if (changedInternal == null)
                    return null;

                return TreeChangedNodeCloner.CloneTree(changedInternal);
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The paths, both flags and the out list pass straight through to
        /// WorkspaceTreeOperations.GetChangesTreeForPaths.
        /// </summary>
        public TreeChangedNode GetChangesTreeForPaths(
            WorkspaceInfo wkInfo, string[] wkPaths,
            bool bRecursive, bool bIgnoreErrors, out List<ItemError> ignoredErrors)
        {
            CmAssert.CheckForNullParams(wkInfo);

            WorkspaceTreeOperations ops = new WorkspaceTreeOperations(wkInfo);
            return ops.GetChangesTreeForPaths(wkPaths, bRecursive, bIgnoreErrors, out ignoredErrors);
        }

        public TreeChangedNode GetChangedNodeForPath(WorkspaceInfo wkInfo, string wkPath)
        {
            CmAssert.CheckForNullParams(wkInfo);

            WorkspaceTreeOperations ops = new WorkspaceTreeOperations(wkInfo);
            return ops.GetChangedNodeForPath(wkPath);
        }

        /// <summary>
        /// Uses the branch-expansion lookup. It throws "ISNOT_WK" when the path is in no workspace
        /// and fails through CheckCmNull with "NO_CO_BR_FOUND" when the solver finds no branch.
        /// </summary>
        public BranchInfo GetWorkingBranch(string path)
        {
            // The workspace is found through WorkspaceHandler here, whereas most methods above
            // look it up through WorkspaceCache.
            WorkspaceInfo wkInfo =
                    WorkspaceHandler.Get().GetWorkspaceFromPath(path);

            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            CheckoutBranchSolver coBrSolver =
                CheckoutBranchSolver.Get(wkInfo);

            BranchInfo result = coBrSolver.GetWorkingBranchWithBranchExpansionByPath(path);

            CmAssert.CheckCmNull(result, "NO_CO_BR_FOUND");

            return result;
        }

        /// <summary>
        /// Same contract as the path overload, resolved by mount instead of by path.
        /// </summary>
        public BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            CmAssert.AssertForNullParams(wkInfo, mount);

            CheckoutBranchSolver coBrSolver =
                CheckoutBranchSolver.Get(wkInfo);

            BranchInfo result = coBrSolver.GetWorkingBranchWithBranchExpansionByMount(mount);

            CmAssert.CheckCmNull(result, "NO_CO_BR_FOUND");

            return result;
        }

        /// <summary>
        /// Uses the lookup without branch expansion and never asserts. It returns null outside a
        /// workspace or when the solver finds nothing.
        /// </summary>
        public BranchInfo TryGetWorkingBranch(string path)
        {
            WorkspaceInfo wkInfo =
                    WorkspaceHandler.Get().GetWorkspaceFromPath(path);

            if (wkInfo == null)
                return null;

            CheckoutBranchSolver coBrSolver =
                CheckoutBranchSolver.Get(wkInfo);

            return coBrSolver.GetWorkingBranchWithoutBranchExpansionByPath(path);
        }

        /// <summary>
        /// Among the branch lookups in this class, only this one checks whether
        /// CheckoutBranchSolver.Get returned null.
        /// </summary>
        public BranchInfo TryGetWorkingBranch(WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            CheckoutBranchSolver coBrSolver =
                CheckoutBranchSolver.Get(wkInfo);

            if (coBrSolver == null)
                return null;

            return coBrSolver.GetWorkingBranchWithoutBranchExpansionByMount(mount);
        }

        /// <summary>
        /// This and the item lookups that follow share one pattern: validate the arguments, return
        /// false or null when the workspace has no tree, otherwise delegate to the tree.
        /// </summary>
        public bool IsValidCmPathForItem(
            WorkspaceInfo wkInfo, MountPointId mountId, string itemCmPath, object itemId)
        {
            CmAssert.CheckForNullParams(wkInfo, mountId);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return false;

            return wkTree.IsValidCmPathForItem(mountId, itemCmPath, itemId);
        }

        public bool IsItemLoaded(
            WorkspaceInfo wkInfo, MountPointWithPath mount, object itemId)
        {
            CmAssert.CheckForNullParams(wkInfo, mount);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return false;

            return wkTree.IsItemLoaded(mount, itemId);
        }

        public bool IsItemUnderFolder(
            WorkspaceInfo wkInfo, MountPointWithPath mount,
            string itemPath, object itemId, object folderId)
        {
            CmAssert.CheckForNullParams(wkInfo, mount);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return false;

            return wkTree.IsItemUnderFolder(mount, itemPath, itemId, folderId);
        }

        public string GetItemCmPath(
            WorkspaceInfo wkInfo, MountPointWithPath mount, object itemId)
        {
            CmAssert.CheckForNullParams(wkInfo, mount);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return null;

            return wkTree.GetItemCmPath(mount, itemId);
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no tree, so callers can tell that case
        /// apart from a list of false values.
        /// </summary>
        public List<bool> AreItemsLoadedOnMountId(
            WorkspaceInfo wkInfo, MountPointId mountId, List<object> itemIds)
        {
            CmAssert.CheckForNullParams(wkInfo, mountId);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return null;

            return wkTree.AreItemsLoadedOnMountId(mountId, itemIds);
        }

        public bool IsItemLoadedOnMountId(
            WorkspaceInfo wkInfo, MountPointId mountId, object itemId)
        {
            CmAssert.CheckForNullParams(wkInfo, mountId);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return false;

            return wkTree.IsItemLoadedOnMountId(mountId, itemId);
        }

        /// <summary>
        /// Does nothing when the workspace has no tree.
        /// </summary>
        public void InvalidateItemFinder(WorkspaceInfo wkInfo)
        {
            CmAssert.CheckForNullParam(wkInfo);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return;

            wkTree.InvalidateItemFinder();
        }

        /// <summary>
        /// An empty dictionary instead of null lets callers iterate the result without a check when
        /// there is no tree.
        /// </summary>
        public IDictionary GetLoadedItems(WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            CmAssert.CheckForNullParams(wkInfo, mount);
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                //not in a workspace
                return new Dictionary<object, object>();

            return wkTree.BuildLoadedItemsCache(mount);
        }

        public WorkspaceTreeNode GetWorkspaceContentForItem(
            WorkspaceInfo wkInfo, MountPointWithPath mount, Object itemId)
        {
            CmAssert.CheckForNullParam(wkInfo);
            CmAssert.CheckForNullParam(itemId);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return null;

            return wkTree.GetLoadedRevisionForItem(mount, itemId);
        }

        /// <summary>
        /// Counts the workspace revisions the tree holds for the directory at path.
        /// </summary>
        public long GetWorkspaceContentCount(WorkspaceInfo wkInfo, string path)
        {
            CmAssert.CheckForNullParams(path, wkInfo); 
            
            return WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetNumberWorkspaceRevisionsForDirectory(path);
        }

        /// <summary>
        /// Returns before validating wkInfo when the list is empty, so an empty list is accepted
        /// even with a null workspace. The foreach casts each element to string, and the items are
        /// removed from the tree one path at a time.
        /// </summary>
        public void DeleteWorkspaceRevisions(WorkspaceInfo wkInfo, IList paths)
        {
            if (paths.Count == 0)
                return;

            CmAssert.CheckForNullParam(wkInfo);

            WorkspaceTree wkTree =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            foreach (string path in paths)
                wkTree.RemoveWorkspaceItem(path);
        }

        /// <summary>
        /// Fetches the checkouts from WorkspaceTreeOperations and completes each entry in place.
        /// Each entry gets the revision from the current tree node, its branch from the server, the
        /// workspace, and the on-current-workspace flag. Entries whose path no longer has a node
        /// are returned as they came.
        /// </summary>
        public IList WkGetCheckedOutRevisions(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeOperations ops = new WorkspaceTreeOperations(wkInfo);

            IList result = ops.GetRevisionCheckouts();
            Dictionary<string, BranchInfo> branchesCache =
                new Dictionary<string, BranchInfo>();

            foreach (RevisionCheckoutInfo itemCo in result)
            {
                WorkspaceTreeNode wkNode = WkGetWorkspaceTreeNode(itemCo.wkPath);
                if (wkNode == null)
                    continue;

                itemCo.revInfo = wkNode.RevInfo;
                // The key joins branch id, repository name and server, so branch 12 in repository
                // "main" on server "srv" gives "12@main@srv". The same branch id in another
                // repository or server gets its own entry.
                var key = string.Format("{0}@{1}@{2}", itemCo.revInfo.BranchId, itemCo.repSpec.Name, itemCo.repSpec.Server);
                BranchInfo branch;
                // On a miss TryGetValue leaves branch null, so each distinct branch is fetched
                // from the server once per call and later checkouts on it reuse the cached
                // BranchInfo.
                branchesCache.TryGetValue(key, out branch);
                if (branch == null)
                {
                    IBranchHandler branchHandler =
                        Codice.Client.Common.CmConnection.Get().GetBranchHandler(itemCo.repSpec.Server);
                    branch =
                        branchHandler.GetBranchInfo(itemCo.revInfo.RepId, itemCo.revInfo.BranchId);
                    branchesCache.Add(key, branch);
                }
                itemCo.bIsOnCurrentWorkspace = true;
                itemCo.brInfo = branch;
                itemCo.wkInfo = wkInfo;
            }

            return result;
        }

        //MountPoint Resolving
        public IMountPointResolver GetMountPointResolver(WorkspaceInfo wkInfo)
        {
            // Builds a new resolver from the tree's current mount points and transformer rules on
            // every call.
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            return new TreeMountPointResolver(wkTree.GetMountPoints(), wkTree.GetTransformerRules());
        }

        public IMountPointResolver GetMountPointResolver(
            IList<MountPointWithPath> mountPoints, IList<ExtendedTransformerRule> transformerRules)
        {
            // Same resolver, built from lists supplied by the caller instead of from a workspace
            // tree.
            return new TreeMountPointResolver(mountPoints, transformerRules);
        }

        //Checking Operations
        public IWorkspaceTreeOperationsChecker GetWorkspaceTreeOperationsChecker(
            WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            return WorkspaceTreeOperationsChecker.BuildWorkspaceTreeOperations(wkInfo, mount);
        }

        /// <summary>
        /// Resolves item ids to their last known paths in two passes. The first asks a resolver
        /// over the recursive workspace tree; the second sends every miss to
        /// PathSolver.SolveItemPath against the repository. When a workspace is given, second-pass
        /// CM paths are converted to workspace paths. Timings of both passes are logged.
        /// </summary>
        public string[] GetItemLastPath(
            RepositoryInfo repInfo, WorkspaceInfo wkInfo, long[] itemIds)
        {
            // TickCount values are in milliseconds; the differences below feed only the debug log.
            long startTime = Environment.TickCount;

            string[] result = new string[itemIds.Length];
            List<long> pendingItemIds = new List<long>();
            List<int> pendingIdxToFill = new List<int>();
            WorkspaceTree wkTree = null;

            WorkspaceRevisionResolver wkResolver = null;

            // '/' applies only when wkInfo is null, and then second-pass results stay as CM paths.
            char separator = '/';
            RepositorySpec repSpec = repInfo.GetRepSpec();
            if (wkInfo != null)
            {
                wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
                // The resolver receives the recursive tree from the client root, so any item
                // loaded anywhere in the workspace is found without a server call.
                wkResolver = new WorkspaceRevisionResolver(wkTree.GetWorkspaceTree(wkInfo.ClientPath, true));

                separator = GluonPath.GetDirectorySeparator(wkInfo.ClientPath);
            }

            for (int i = 0; i < itemIds.Length; i++)
            {
                long itemId = itemIds[i];

                string wkPath = null;
                if (wkResolver != null)
                    wkPath = wkResolver.GetPath(itemId, repSpec);

                if (wkPath != null)
                {
                    result[i] = wkPath;
                    continue;
                }

                // Both lists grow together, so position k in each refers to the same item. For
                // example, ids [5, 7, 9] with only 7 found locally give pending ids [5, 9] and
                // indexes [0, 2].
                pendingItemIds.Add(itemId);
                pendingIdxToFill.Add(i);
            }

            // This is the time spent in the first pass.
            long simpleStepEndTime = Environment.TickCount - startTime;

            // Called even when every id was found in the first pass, in which case it gets an
            // empty array.
            string[] lastPaths = PathSolver.SolveItemPath(
                repInfo, pendingItemIds.ToArray());

            for (int i = 0; i < pendingIdxToFill.Count; i++)
            {
                int fillIdx = pendingIdxToFill[i];
                // lastPaths[i] belongs to pendingItemIds[i], whose slot is pendingIdxToFill[i]. In
                // the example above, lastPaths[1] goes to result[2].
                result[fillIdx] = lastPaths[i];

                if (wkInfo != null)
                {
                    result[fillIdx] = GluonPath.GetWorkspacePathFromCmPath(
                        wkInfo.ClientPath, result[fillIdx], separator);
                }
            }

            // The second-pass time is the elapsed total minus the first-pass time.
            long complexStepEndTime = Environment.TickCount - startTime - simpleStepEndTime;

            logItemLast.DebugFormat(
                "GetItemLastPath: [Total: {0}ms] [Simple Resolution:{1}] [Complex Resolution:{2}]",
                Environment.TickCount - startTime,
                simpleStepEndTime,
                complexStepEndTime);

            return result;
        }

        /// <summary>
        /// Both branches return a two-entry list: a repository spec, then a changeset number. The
        /// entries come either from the loaded tree or from the selector's target.
        /// </summary>
        public IList GetWorkspaceStatus(WorkspaceInfo wkInfo, bool bSelector)
        {
            if (!bSelector)
                return GetWorkspaceStatus(wkInfo);

            return GetSelectorStatus(wkInfo);
        }

        public void OverrideLoadedDirectoryRevisions(WorkspaceInfo wkInfo, List<MountPoint> mountPoints,
            List<TreeNode> trees, bool bPreserveCheckouts)
        {
            // The overrider receives the mount points and trees, and bPreserveCheckouts is passed
            // through to it.
            WorkspaceTreesOverrider ovrd = new WorkspaceTreesOverrider(mountPoints, trees);
            ovrd.OverrideDirectoryRevisions(wkInfo, bPreserveCheckouts);
        }

        /// <summary>
        /// Infers the loaded branch from the first checked-out node found depth-first in the
        /// changes tree, returning the branch id of that node's revision. It returns -1 when there
        /// are no changes, no checkout, or no tree node at the found path. The whole lookup runs
        /// under the reader lock.
        /// </summary>
        public long GetLoadedBranchIdBasedOnChanges(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();

            try
            {
                ChangedNode changesTree =
                    WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UnsafeGetInternalChangesTree(false);

                if (changesTree == null)
                    return -1;

                // The search starts from the client root, so the path it returns is in client form
                // and can go straight to UnsafeGetInternalNode.
                string checkoutNodePath = FindFirstCheckoutOnWk(wkInfo.ClientPath, changesTree);
                if (string.IsNullOrEmpty(checkoutNodePath))
                    return -1;

                WorkspaceTreeNode wkNode =
                    WorkspaceTreeCache.GetWorkspaceTree(wkInfo).UnsafeGetInternalNode(
                        checkoutNodePath);

                if (wkNode == null)
                    return -1;

                return wkNode.RevInfo.BranchId;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Pre-order depth-first search: a node is tested before its children, and children in
        /// Children order, so the first match wins. Paths are built with Path.Combine, so parent
        /// "c:\wk\src" and node "a.cs" give "c:\wk\src\a.cs" on Windows.
        /// </summary>
        private string FindFirstCheckoutOnWk(string wkPath, ChangedNode node)
        {
            string nodePath = Path.Combine(wkPath, node.Name);

            // A checked-out node is returned without visiting its children.
            if (node.CheckedOut)
                return nodePath;

            if (!node.HasChildren)
                return null;

            foreach (TreeChangedNode childNode in node.Children)
            {
                string resultPath = FindFirstCheckoutOnWk(nodePath, childNode);
                if (resultPath != null)
                    return resultPath;
            }

            return null;
        }

        /// <summary>
        /// Returns an ArrayList holding the repository spec of the workspace root and the loaded
        /// changeset, in that order, or null when there is no tree. Callers read the entries by
        /// position.
        /// </summary>
        public IList GetWorkspaceStatus(WorkspaceInfo wkInfo)
        {
            WorkspaceTree wkTree =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return null;

            RepositorySpec repSpec =
                wkTree.GetRepSpecForItem(wkInfo.ClientPath);

            long loadedChangeset = GetLoadedChangeset(wkInfo);

            IList result = new ArrayList();

            result.Add(repSpec);
            result.Add(loadedChangeset);

            return result;
        }

        /// <summary>
        /// Same two-entry shape, taken from the selector's target repository and changeset. Returns
        /// null when there is no selector or it has no repository selectors.
        /// </summary>
        IList GetSelectorStatus(WorkspaceInfo wkInfo)
        {
            WorkspaceSelector selector =
                SelectorHandler.Get().GetSelector(wkInfo, true);

            if (selector == null || selector.Selectors == null)
                return null;

            long targetChangeset =
                SelectorHandler.Get().GetTargetChangeset(selector);

            RepositoryInfo repInfo =
                SelectorHandler.Get().GetTargetRepInfo(selector);

            IList result = new ArrayList();

            result.Add(repInfo.GetRepSpec());
            result.Add(targetChangeset);

            return result;
        }

        /// <summary>
        /// Persists the workspace's tree through its Save method.
        /// </summary>
        public void SaveTree(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeCache.GetWorkspaceTree(wkInfo).Save();
        }

        /// <summary>
        /// Returns one repository per repository selector, in selector order. The first selector
        /// whose repository can't be resolved throws "NO_CONTACT_REP_IN_SELECTOR" with its name, so
        /// a list is returned only when all resolve.
        /// </summary>
        public IList GetRepositoriesFromWorkspace(WorkspaceInfo wkInfo)
        {
            CmAssert.AssertIsNotNull(wkInfo);

            WorkspaceSelector brSelector = SelectorHandler.Get().GetSelector(wkInfo, false);

            if (brSelector == null)
                return null;

            List<RepositoryInfo> repList = new List<RepositoryInfo>();

            RepositorySelector[] repSelectorList = brSelector.Selectors;

            foreach (RepositorySelector repSelector in repSelectorList)
            {
                RepositoryInfo repInfo = SelectorHandler.Get().GetSelectorRepository(repSelector.name);

                if (repInfo == null)
                    throw new CmException("NO_CONTACT_REP_IN_SELECTOR", repSelector.name);

                repList.Add(repInfo);
            }

            return repList;
        }

        /// <summary>
        /// With bFailOnError false, a CmException becomes null. Other exception types propagate
        /// regardless of the flag.
        /// </summary>
        RepositoryInfo GetRepInfo(RepositorySpec repSpec, bool bFailOnError)
        {
            try
            {
                return Codice.Client.Common.RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            }
            catch (CmException e)
            {
                if (bFailOnError)
                    throw e;

                return null;
            }
        }

        /// <summary>
        /// Recomputes the branch id of every checked-out node under the writer lock. The given
        /// branch is seeded into the solver's cache for the workspace root mount before the walk.
        /// The cache is disabled in the inner finally even if the walk throws, and the lock is
        /// released with the info returned by AcquireWriterLock.
        /// </summary>
        public void UpdateCheckoutBranch(WorkspaceInfo wkInfo, BranchInfo branchInfo)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = wkTree.AcquireWriterLock();
            try
            {
                WorkspaceTreeNode root = wkTree.UnsafeGetInternalRootNode();

                CheckoutBranchSolver coBrSolver =
                    CheckoutBranchSolver.Get(wkInfo);

                try
                {
                    coBrSolver.EnableResolvedBranchCache();

                    // Nodes outside any xlink are resolved against this root mount, built from the
                    // root node's repository spec.
                    MountPointWithPath mount = MountPointWithPath.BuildWorkspaceRootMountPoint(
                        root.RepSpec);

                    coBrSolver.SetCheckoutBranchToCache(mount, branchInfo);

                    UpdateCheckoutBranch(root, mount, coBrSolver);
                }
                finally
                {
                    coBrSolver.DisableResolverdBranchCache();
                }
            }
            finally
            {
                wkTree.ReleaseWriterLock(ref lockInfo);
            }
        }

        /// <summary>
        /// Recursive walk that carries the current mount down the tree. An xlink node switches the
        /// mount to one built from the xlink GUID under the enclosing mount. Checked-out nodes get
        /// their branch id from the solver, and only directories are descended into.
        /// </summary>
        void UpdateCheckoutBranch(
            WorkspaceTreeNode node, MountPointWithPath mount, CheckoutBranchSolver coBrSolver)
        {
            if (node == null)
                return;

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
            {
                // mount is a parameter, so this switch affects only this node and its subtree
                // while siblings keep the enclosing mount.
                mount = new MountPointWithPath(
                    MountPointId.BuildForXlink(
                        XlinkWorkspaceTreeNode.GetXlink(node).GUID,
                        mount.Id),
                    node.RepSpec,
                    WorkspaceNodeOperations.GetCmPath(node));
            }

            if (node.RevInfo.CheckedOut)
            {
                node.RevInfo.BranchId = coBrSolver.GetWorkingBranchIdWithBranchExpansionByMount(mount);
            }

            // Files end the recursion here after their own branch id has been updated.
            if (node.RevInfo.Type != EnumRevisionType.enDirectory)
                return;

            if (!node.HasChildren)
                return;

            foreach (WorkspaceTreeNode childNode in node.Children)
                UpdateCheckoutBranch(childNode, mount, coBrSolver);
        }

        public IList<ExtendedTransformerRule> GetTransformerRules(WorkspaceInfo wkInfo)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            return wkTree.GetTransformerRules();
        }

        /// <summary>
        /// Collects the workspace's xlinks under the reader lock. The walk starts at each child of
        /// the root with the root mount and CM path "/", so the root node itself is never tested as
        /// an xlink.
        /// </summary>
        public WorkspaceXlinkList GetWorkspaceXlinks(WorkspaceInfo wkInfo)
        {
            WorkspaceXlinkList result = new WorkspaceXlinkList();
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();
            try
            {
                WorkspaceTreeNode root = wkTree.UnsafeGetInternalRootNode();

                if (!root.HasChildren)
                    return result;

                foreach (WorkspaceTreeNode node in root.Children)
                    FindXlinks(wkTree, MountPointId.WORKSPACE_ROOT, "/", node, result);
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }

            return result;
        }

        /// <summary>
        /// Matches the given xlink to a workspace xlink by changeset GUID. When one matches, the
        /// result is the path relative to that xlink's root; otherwise it is the CM path relative
        /// to the workspace. Throws "ISNOT_WK" when the path is in no workspace.
        /// </summary>
        public string GetPartialXlinkedCmPath(
            string wksPath, Xlink xlink, out WorkspaceXlink wkXlink)
        {
            WorkspaceInfo wkInfo =
                WorkspaceHandler.Get().GetWorkspaceFromPath(wksPath);

            if (wkInfo == null)
                throw new CmException("ISNOT_WK", wksPath);

            wkXlink = GetWorkspaceXlink(wkInfo, xlink);

             if (wkXlink == null)
                return GluonPath.ClientToCM(wksPath, wkInfo.ClientPath);

             return GetServerPathFromLocalPath(wkInfo, wkXlink, wksPath);
        }

        /// <summary>
        /// Rebuilds the full xlink list on every call and searches it linearly. The first workspace
        /// xlink with the same changeset GUID wins, and the result is null when none matches.
        /// </summary>
        WorkspaceXlink GetWorkspaceXlink(WorkspaceInfo wkInfo, Xlink xlink)
        {
            WorkspaceXlinkList list = GetWorkspaceXlinks(wkInfo);

            foreach (WorkspaceXlink wkXlink in list.GetXLinksList())
            {
                if (wkXlink.ChangesetGuid == xlink.ChangesetGuid)
                    return wkXlink;
            }

            return null;
        }

        /// <summary>
        /// An xlink at "/lib" and a path whose CM form is "/lib/src/a.c" give "/src/a.c", while the
        /// xlink path itself gives "/". The prefix is cut by length alone, so the path has to lie
        /// at or below the xlink's path.
        /// </summary>
        string GetServerPathFromLocalPath(
            WorkspaceInfo wkInfo, WorkspaceXlink wkXlink, string currentPath)
        {
            string cmPath = GluonPath.ClientToCM(currentPath, wkInfo.ClientPath);

            if (cmPath == wkXlink.Path)
                return "/";

            //get xlink path remainder
            string localXlinkPathRemainder = cmPath.Substring(wkXlink.Path.Length);

            return localXlinkPathRemainder;
        }

        /// <summary>
        /// Builds a flags value for a client path. A missing node is Private, and a node without
        /// revision info is Checkedin. A checked-out file returns at once; otherwise the changes
        /// tree refines the result. For example, a checked-in directory with changes below it that
        /// was also moved yields Checkedin | ContainsChanges | Moved.
        /// </summary>
        public WktreeNodeStatus GetWorkspaceTreeNodeStatus(
            WorkspaceInfo wkInfo, string wkPath)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();

            try
            {
                WorkspaceTreeNode node = wkTree.UnsafeGetInternalNode(wkPath);

                if (node == null)
                    return WktreeNodeStatus.Private;

                if (node.RevInfo == null)
                    return WktreeNodeStatus.Checkedin;

                WktreeNodeStatus result = node.RevInfo.CheckedOut ?
                    WktreeNodeStatus.Checkedout : WktreeNodeStatus.Checkedin;

                // A checked-out file skips the changes tree, so Moved and ContainsChanges are
                // never added to its result.
                if (node.RevInfo.Type != EnumRevisionType.enDirectory &&
                    result == WktreeNodeStatus.Checkedout)
                    return result;

                TreeChangedNode changesTree =
                    wkTree.UnsafeGetInternalChangesTree(false);

                if (changesTree == null)
                    return result;

                string cmPath = GluonPath.ClientToCM(wkPath, wkInfo.ClientPath);

                TreeChangedNode chNode = TreeWalker.GetNodeForPath(cmPath, changesTree) as TreeChangedNode;

                if (chNode == null)
                    return result;

                // This is an assignment, not an OR, so copied or replaced nodes restart as
                // Checkedout before the flags below are added.
                if (chNode.Copied || chNode.Replaced)
                    result = WktreeNodeStatus.Checkedout;

                if (chNode.HasChildren)
                    result |= WktreeNodeStatus.ContainsChanges;

                if (chNode.Moved)
                    result |= WktreeNodeStatus.Moved;

                return result;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns the item id and sets mountId to the mount that holds the node. Both are null
        /// when the node is missing, and the id is null when the node has no revision info. An
        /// xlink node is reported as an item of its enclosing mount: mountId becomes its Parent and
        /// the xlink GUID is returned in place of an item id.
        /// </summary>
        public object GetItemIdWithMountPointIdFromPath(
            WorkspaceInfo wkInfo, string wkPath, out MountPointId mountId)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();

            try
            {
                WorkspaceTreeNode node = wkTree.UnsafeGetInternalNode(wkPath);

                if (node == null)
                {
                    mountId = null;
                    return null;
                }

                mountId = wkTree.UnsafeGetMountPointFromInternalNode(node).Id;

                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                {
                    mountId = mountId.Parent;
                    return XlinkWorkspaceTreeNode.GetXlink(node).GUID;
                }

                return node.RevInfo == null ? null : node.RevInfo.ItemId;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns the tree's LocalItemIdSequencer; no lock is taken here.
        /// </summary>
        public LocalItemIdSequencer GetInternalWorkspaceLocalItemIdSequencer(WorkspaceInfo wkInfo)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            return wkTree.GetInternalLocalItemIdSquencer();
        }

        /// <summary>
        /// Depth-first walk that carries the current mount id and parent CM path down the tree.
        /// Each xlink node adds a WorkspaceXlink filled from a copy of the xlink, plus its mount
        /// id, CM path, parent item id and mount-relative path. Transformed nodes switch the mount
        /// id passed to their children.
        /// </summary>
        void FindXlinks(
            WorkspaceTree wkTree, MountPointId mountId, string parentCmPath, WorkspaceTreeNode wkNode, WorkspaceXlinkList list)
        {
            string nodeCmPath = GluonPath.CombineCmPath(parentCmPath, wkNode.Name);

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode))
            {
                ClientXlink xlink = ((XlinkWorkspaceTreeNode)wkNode).Xlink;
                // The new mount id is built from the GUID and the enclosing mount id, so an xlink
                // nested inside another xlink gets a mount whose parent is the outer xlink's
                // mount.
                mountId = MountPointId.BuildForXlink(xlink.GUID, mountId);
                WorkspaceXlink wkXlink = new WorkspaceXlink();
                xlink.Copy(wkXlink);
                wkXlink.MountId = mountId;
                wkXlink.Path = nodeCmPath;
                // Reads the parent's revision info; the walk starts at the root's children, so
                // every visited node has a parent.
                wkXlink.ParentItemId = wkNode.Parent.RevInfo.ItemId;
                // The relative path is the parent's CM path within its mount plus this node's
                // name, matching what GetMountPointRelativeOriginalCmPath exposes.
                wkXlink.RelativePath = GluonPath.CombineCmPath(
                    wkTree.GetMountPointRelativeOriginalCmPath(parentCmPath), wkNode.Name);
                list.Add(wkXlink);
            }

            // This check runs after the xlink check, so a node that is both has its children
            // walked with the transformed mount id.
            if (TransformedWorkspaceTreeNode.IsTransformedNode(wkNode))
                mountId = TransformedWorkspaceTreeNode.GetTransformedMountId(wkNode);

            if (!wkNode.HasChildren)
                return;

            foreach (WorkspaceTreeNode node in wkNode.Children)
            {
                FindXlinks(wkTree, mountId, nodeCmPath, node, list);
            }
        }

        /// <summary>
        /// Used only for the timing line written by GetItemLastPath.
        /// </summary>
        static readonly ILog logItemLast = LogManager.GetLogger("ItemLastPath");
        static readonly ILog mLog = LogManager.GetLogger("WorkspaceTreeHandler");
        static WorkspaceTreeHandler mInstance = null;

        /// <summary>
        /// WkGetWorkspaceTreeNodes switches to the block resolver only when it gets more paths than
        /// this.
        /// </summary>
        private const int LIMIT_TO_RESOLVE_WKREVS_IN_BLOCK = 20000;
    }
}
