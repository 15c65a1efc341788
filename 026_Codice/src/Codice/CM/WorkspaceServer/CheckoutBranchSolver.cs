/*
 * Resolves which branch is checked out for a workspace path or mount point. For the root mount it
 * takes the checkout rule from the workspace selector and fetches that branch by name from the
 * server. For an xlinked mount it walks the mount chain from the root downward, expanding each
 * xlink through ClientXlinkBranchExpander with the previous branch as parent. Instances are shared
 * per client path through a static dictionary. An optional per-mount cache, switched on by
 * EnableResolvedBranchCache, also keeps the xlink finder and rules updater while enabled. GameUI
 * workspaces use a head-based finder and a no-op updater.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.Mount;

using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.BranchExpansion;
using Codice.CM.WorkspaceServer.Tree;
using Codice.CM.WorkspaceServer.Tree.GameUI;

namespace Codice.CM.WorkspaceServer
{
    public class CheckoutBranchSolver : IWorkingBranchIdResolver
    {
        /// <summary>
        /// Strategy for getting a mount's ClientXlink, picked per workspace kind in
        /// BuildClientXlinkFinder.
        /// </summary>
        internal interface IClientXlinkFinder
        {
            Codice.Client.Commands.Xlinks.ClientXlink GetClientXlink(
                MountPointWithPath mount);
        }

        public CheckoutBranchSolver(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mMainBrIdCache = new WorkspaceMainBranchIdCache(wkInfo);
        }

        /// <summary>
        /// Returns the shared solver for the workspace's client path, replacing the stored one when
        /// its workspace Id differs, so a different workspace at the same path gets a fresh solver
        /// and an empty cache.
        /// </summary>
        public static CheckoutBranchSolver Get(WorkspaceInfo wkInfo)
        {
            CheckoutBranchSolver result;

            lock (mSyncRoot)
            {
                if (!mCoBrSolvers.TryGetValue(wkInfo.ClientPath, out result))
                {
                    result = new CheckoutBranchSolver(wkInfo);
                    mCoBrSolvers.Add(wkInfo.ClientPath, result);
                }

                if (result.mWkInfo.Id != wkInfo.Id)
                {
                    result = new CheckoutBranchSolver(wkInfo);
                    mCoBrSolvers[wkInfo.ClientPath] = result;
                }
            }

            return result;
        }

        internal static void Remove(
            WorkspaceInfo wkInfo)
        {
            lock (mSyncRoot)
            {
                mCoBrSolvers.Remove(wkInfo.ClientPath);
            }
        }

        /// <summary>
        /// Enabling starts an empty cache; a second call keeps the entries already there.
        /// </summary>
        public void EnableResolvedBranchCache()
        {
            lock (mCacheLock)
            {
                if (IsCacheEnabled())
                    return;

                mSolvedBranches = new Dictionary<MountPointId, BranchInfo>();
            }
        }

        /// <summary>
        /// Disabling also drops the kept finder and updater, so the next resolution builds new
        /// ones; for example, a HeadClientXlinkFinder then reloads head.
        /// </summary>
        public void DisableResolverdBranchCache()
        {
            lock (mCacheLock)
            {
                if (!IsCacheEnabled())
                    return;

                if (mSolvedBranches != null)
                    mSolvedBranches.Clear();

                mRulesUpdater = null;
                mXlinkFinder = null;

                mSolvedBranches = null;
            }
        }

        /// <summary>
        /// Returns -1 when the path maps to no mount point.
        /// </summary>
        public long GetWorkingBranchIdWithBranchExpansionByPath(string path)
        {
            MountPointWithPath mount = GetMountPointFromPath(path);

            if (mount == null)
                return -1L;

            return GetWorkingBranchIdWithBranchExpansionByMount(mount);
        }

        public long GetWorkingBranchIdWithBranchExpansionByMount(
            MountPointWithPath mount)
        {
            if (mount == null)
                return -1L;

            long brId;

            // The root mount uses the stamp-checked main branch id cache even when the per-mount
            // cache is disabled. For example, the first call resolves id 5 and stores it; later
            // calls return 5 without a server call until the selector stamp changes.
            if (mount.IsWorkspaceRoot &&
                mMainBrIdCache.TryGetWorkspaceMainBranchId(out brId))
                return brId;

            BranchInfo brInfo = GetMountWorkingBranch(mount, true);

            // An unresolved branch becomes -1, which the id cache treats as empty, so an
            // unresolved root is resolved again on every call.
            brId = brInfo == null ? -1L : brInfo.Id;

            if (mount.IsWorkspaceRoot)
                mMainBrIdCache.SetWorkspaceMainBranchId(brId);

            return brId;
        }

        public BranchInfo GetWorkingBranchWithBranchExpansionByPath(string path)
        {
            return GetPathWorkingBranch(path, true);
        }

        internal BranchInfo GetWorkingBranchWithoutBranchExpansionByPath(string path)
        {
            return GetPathWorkingBranch(path, false);
        }

        internal BranchInfo GetWorkingBranchWithoutBranchExpansionByMount(
            MountPointWithPath mount)
        {
            return GetMountWorkingBranch(mount, false);
        }

        internal BranchInfo GetWorkingBranchWithBranchExpansionByMount(
            MountPointWithPath mount)
        {
            return GetMountWorkingBranch(mount, true);
        }

        /// <summary>
        /// Does nothing when the cache is disabled or the branch is null, so failed resolutions are
        /// never cached and are retried later.
        /// </summary>
        internal void SetCheckoutBranchToCache(
            MountPointWithPath mount,
            BranchInfo brInfo)
        {
            lock (mCacheLock)
            {
                if (mSolvedBranches == null)
                    return;

                if (brInfo == null)
                    return;

                mSolvedBranches[mount.Id] = brInfo;
            }
        }

        internal BranchInfo GetPathWorkingBranch(string path, bool bAllowBranchExpansion)
        {
            MountPointWithPath mount = GetMountPointFromPath(path);

            if (mount == null)
                return null;

            return GetMountWorkingBranch(mount, bAllowBranchExpansion);
        }

        MountPointWithPath GetMountPointFromPath(string path)
        {
            string cmPath = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);

            return GetMountPointFromCmPath(cmPath);
        }

        MountPointWithPath GetMountPointFromCmPath(string cmPath)
        {
            return WorkspaceTreeHandler.Get().GetMountPointFromCmPath(mWkInfo, cmPath);
        }

        BranchInfo GetMountWorkingBranch(
            MountPointWithPath mount,
            bool bAllowBranchExpansion)
        {
            // The root mount comes from the selector; every other mount goes through xlink
            // expansion.
            if (mount.IsWorkspaceRoot)
                return GetMainCheckoutBranchInfo(mount);

            return GetXlinkExpansionBranchInfo(mount, bAllowBranchExpansion);
        }

        BranchInfo GetMainCheckoutBranchInfo(
            MountPointWithPath rootMount)
        {
            BranchInfo cachedBrInfo = GetCheckoutBranchFromCache(rootMount);

            if (cachedBrInfo != null)
                return cachedBrInfo;

            WorkspaceSelector userSelector =
                SelectorHandler.Get().GetSelector(mWkInfo, false);

            // Picks the repository rule whose spec equals the root mount's spec.
            RepositorySelector repRules = FindSelectorRule(rootMount, userSelector);

            // No matching repository rule, or one without item rules, means no checkout branch.
            if (repRules == null ||
                repRules.items == null ||
                repRules.items.Length == 0)
                return null;

            // The root mount is resolved with the rule for the repository root path.
            ItemSelector itemRule = GetSelectorRuleForCmPath(repRules, "/");

            BranchInfo result = GetBranchInfo(rootMount, itemRule);

            SetCheckoutBranchToCache(rootMount, result);

            return result;
        }

        RepositorySelector FindSelectorRule(
            MountPointWithPath mount,
            WorkspaceSelector userSelector)
        {
            // The first rule whose spec equals the mount's spec wins, so rule order in the
            // selector matters.
            foreach (RepositorySelector rule in userSelector.Selectors)
            {
                RepositorySpec repSpec =
                    SelectorHandler.Get().GetSelectorRepSpec(rule.name);

                if (mount.RepSpec.Equals(repSpec))
                    return rule;
            }

            return null;
        }

        ItemSelector GetSelectorRuleForCmPath(
            RepositorySelector repRules,
            string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return null;

            if (repRules.items.Length == 0)
                return null;

            // A single item rule is returned without checking whether it covers cmPath.
            if (repRules.items.Length == 1)
                return repRules.items[0];

            // When the rule has a mount, cmPath is first passed through ExtractRepositoryMountPath
            // with that mount; then the first item whose path passes InCmPath is chosen, so item
            // order decides overlaps.
            if (repRules.mount != null &&
                repRules.mount != string.Empty)
            {
                cmPath = WorkspacePath.ExtractRepositoryMountPath(
                    repRules.mount, cmPath);
            }

            foreach (ItemSelector itemRule in repRules.items)
            {
                if (WorkspacePath.InCmPath(cmPath, itemRule.path))
                    return itemRule;
            }

            return null;
        }

        BranchInfo GetBranchInfo(
            MountPointWithPath mount,
            ItemSelector itemRule)
        {
            // A missing rule, or one without a checkout branch name, yields null rather than a
            // server lookup.
            if (itemRule == null || itemRule.checkout == null ||
                string.IsNullOrEmpty(itemRule.checkout.name))
            {
                return null;
            }

            string brName = itemRule.checkout.name;

            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

            // The branch is looked up by name on the server that holds the mount's repository.
            return CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfoByName(repInfo.Id, brName);
        }

        BranchInfo GetXlinkExpansionBranchInfo(
            MountPointWithPath xlinkMount,
            bool bAllowBranchExpansion)
        {
            BranchInfo cachedBrInfo = GetCheckoutBranchFromCache(xlinkMount);

            if (cachedBrInfo != null)
                return cachedBrInfo;

            // The loop resolves mounts[1] onward in order, then the target is resolved with the
            // last result as parent. For a target B under xlink A, with mounts root and A, A is
            // resolved from the root branch and B from A's branch; any null on the way returns
            // null.
            IList<MountPointWithPath> mounts = GetMountPointsParentsOfFromRootToBottom(xlinkMount);

            // A null list, returned when the workspace tree is missing, fails this assertion
            // before indexing.
            CmAssert.AssertFalse(mounts == null || mounts.Count == 0);
            CmAssert.AssertTrue(mounts[0].IsWorkspaceRoot);

            BranchInfo rootBrInfo = GetMainCheckoutBranchInfo(mounts[0]);

            if (rootBrInfo == null)
                return null;

            // One finder and one updater serve the whole walk, so every mount on the chain sees
            // the same xlink source.
            IClientXlinkFinder clientXlinkFinder = GetClientXlinkFinder();
            XlinkBranchExpander.IExpansionRulesUpdater xlinkRulesUpdater = GetRulesUpdater();

            BranchInfo brInfo = rootBrInfo;

            //check if a mount branch has been solved during the execution
            //if so, use it to get the xlinked branch for the specified xlink...
            for (int i = 1; i < mounts.Count; i++)
            {
                brInfo = GetXlinkExpansionBranchInfo(
                    mounts[i],
                    rootBrInfo,
                    brInfo,
                    bAllowBranchExpansion,
                    clientXlinkFinder,
                    xlinkRulesUpdater);

                if (brInfo == null)
                    return null;
            }

            // This is the target
            cachedBrInfo = GetXlinkBranchInfo(
                xlinkMount,
                rootBrInfo,
                brInfo,
                bAllowBranchExpansion,
                clientXlinkFinder,
                xlinkRulesUpdater);

            // The target is cached here, while intermediate mounts are cached inside the overload
            // used by the loop.
            if (cachedBrInfo != null)
                SetCheckoutBranchToCache(xlinkMount, cachedBrInfo);

            return cachedBrInfo;
        }

        /// <summary>
        /// Checks the cache for each intermediate mount, so repeated walks through the same xlinks
        /// reuse earlier results.
        /// </summary>
        BranchInfo GetXlinkExpansionBranchInfo(
            MountPointWithPath xlinkMount,
            BranchInfo rootBrInfo,
            BranchInfo parentRepBrInfo,
            bool bAllowBranchExpansion,
            IClientXlinkFinder xlinkFinder,
            XlinkBranchExpander.IExpansionRulesUpdater rulesUpdater)
        {
            BranchInfo cachedBrInfo = GetCheckoutBranchFromCache(xlinkMount);

            if (cachedBrInfo != null)
                return cachedBrInfo;

            cachedBrInfo = GetXlinkBranchInfo(
                xlinkMount,
                rootBrInfo,
                parentRepBrInfo,
                bAllowBranchExpansion,
                xlinkFinder,
                rulesUpdater);

            if (cachedBrInfo != null)
                SetCheckoutBranchToCache(xlinkMount, cachedBrInfo);

            return cachedBrInfo;
        }


        BranchInfo GetXlinkBranchInfo(
            MountPointWithPath xlinkMount,
            BranchInfo rootBrInfo,
            BranchInfo parentRepBrInfo,
            bool bAllowBranchExpansion,
            IClientXlinkFinder xlinkFinder,
            XlinkBranchExpander.IExpansionRulesUpdater rulesUpdater)
        {
            // The finder may throw here, as HeadClientXlinkFinder does, or may pass null when no
            // workspace tree is found, as WorkspaceClientXlinkFinder does.
            return ClientXlinkBranchExpander.GetXlinkExpansionBranchInfo(
                xlinkMount.MountPath,
                xlinkFinder.GetClientXlink(xlinkMount),
                rootBrInfo,
                parentRepBrInfo,
                bAllowBranchExpansion,
                rulesUpdater);
        }

        IList<MountPointWithPath> GetMountPointsParentsOfFromRootToBottom(
            MountPointWithPath xlinkMount)
        {
            Codice.CM.WorkspaceServer.Tree.WorkspaceTree wkTree =
                Codice.CM.WorkspaceServer.Tree.WorkspaceTreeCache.GetWorkspaceTree(
                    mWkInfo);

            if (wkTree == null)
                return null;

            return wkTree.GetMountPointsParentsOfFromRootToBottom(
                xlinkMount.MountPath);
        }

        BranchInfo GetCheckoutBranchFromCache(MountPointWithPath mount)
        {
            lock (mCacheLock)
            {
                if (mSolvedBranches == null)
                    return null;

                BranchInfo result;

                if (mSolvedBranches.TryGetValue(mount.Id, out result))
                    return result;

                return null;
            }
        }

        /// <summary>
        /// The updater is kept only while the cache is enabled; otherwise a new one is built on
        /// each resolution.
        /// </summary>
        XlinkBranchExpander.IExpansionRulesUpdater GetRulesUpdater()
        {
            if (mRulesUpdater != null)
                return mRulesUpdater;

            XlinkBranchExpander.IExpansionRulesUpdater rulesUpdater = BuildRulesUpdater();

            if (IsCacheEnabled())
                mRulesUpdater = rulesUpdater;

            return rulesUpdater;
        }

        XlinkBranchExpander.IExpansionRulesUpdater BuildRulesUpdater()
        {
            if (IsGameUIWorkspace())
                return new EmptyExpansionRulesUpdater();

            return new WorkspaceExpansionRulesUpdater(mWkInfo);
        }

        /// <summary>
        /// The finder follows the same rule as the updater: it is kept only while the cache is
        /// enabled.
        /// </summary>
        IClientXlinkFinder GetClientXlinkFinder()
        {
            if (mXlinkFinder != null)
                return mXlinkFinder;

            IClientXlinkFinder xlinkFinder = BuildClientXlinkFinder();

            if (IsCacheEnabled())
                mXlinkFinder = xlinkFinder;

            return xlinkFinder;
        }

        IClientXlinkFinder BuildClientXlinkFinder()
        {
            if (IsGameUIWorkspace())
                return new HeadClientXlinkFinder(mWkInfo);

            return new WorkspaceClientXlinkFinder(mWkInfo);
        }

        /// <summary>
        /// A workspace with no tree in WorkspaceTreeCache is treated as not GameUI.
        /// </summary>
        bool IsGameUIWorkspace()
        {
            Codice.CM.WorkspaceServer.Tree.WorkspaceTree wkTree =
                Codice.CM.WorkspaceServer.Tree.WorkspaceTreeCache.GetWorkspaceTree(
                    mWkInfo);

            if (wkTree == null)
                return false;

            return wkTree.IsGameUIWorkspace();
        }

        bool IsCacheEnabled()
        {
            return mSolvedBranches != null;
        }

        readonly WorkspaceInfo mWkInfo;

        XlinkBranchExpander.IExpansionRulesUpdater mRulesUpdater = null;
        IClientXlinkFinder mXlinkFinder = null;

        /// <summary>
        /// Null means the per-mount cache is disabled; reads and writes take mCacheLock.
        /// </summary>
        Dictionary<MountPointId, BranchInfo> mSolvedBranches;

        readonly object mCacheLock = new object();

        readonly WorkspaceMainBranchIdCache mMainBrIdCache;

        static readonly object mSyncRoot = new object();
        /// <summary>
        /// Keyed by client path, with PathHelper's comparer deciding which paths count as equal.
        /// </summary>
        static readonly Dictionary<string, CheckoutBranchSolver> mCoBrSolvers =
            new Dictionary<string, CheckoutBranchSolver>(
                PathHelper.GetPathComparer());

    }
}
