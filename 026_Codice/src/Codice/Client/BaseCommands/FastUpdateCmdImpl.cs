/*
 * Runs a fast update of a workspace from its loaded changeset to the changeset and repository its
 * selector targets. Update locks the workspace and reads both snapshots into a FastUpdateInfo. It
 * runs the before-update triggers, then turns the snapshots into a FastUpdateMergeInfo holding the
 * merge source, the merge result and a repository-changed flag, and hands that to a
 * FastUpdateChangesApplier. Requirement checks (pending merges, pending changes, conflicts,
 * cloaked rules, transformer rules) stop the update by throwing CmClientException. An optional
 * FastUpdateProgress gates each stage and reports cancellation. FastUpdateFactory wires the
 * default collaborators from CmConnection, and the small adapter classes implement the nested
 * interfaces.
 */
namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Holds only injected collaborators plus mStats, which every Update call replaces, so one
    /// instance carries the statistics of its latest run.
    /// </summary>
    public class FastUpdateCmdImpl : CmdImpl
    {
        /// <summary>
        /// Passed on to FastUpdateReadonlySubtreeMergeFinder and to the changes applier; the
        /// default ConnectionProvider below forwards to CmConnection.
        /// </summary>
        public interface IConnectionProvider
        {
            Codice.CM.Interfaces.IItemHandler GetItemHandler(string server);
        }
        /// <summary>
        /// Computes the merge of a source into the workspace; used for the main update and directly
        /// for readonly xlinks rooted at "/".
        /// </summary>
        public interface IMergeFinder
        {
            Codice.CM.Common.MergeResult FindMerge(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.CM.Common.MergeSource source);
        }
        /// <summary>
        /// Not called in this class; it is only handed to FastUpdateChangesApplier.
        /// </summary>
        public interface ITreeProvider
        {
            Codice.CM.Common.Tree.TreeNode GetChangesetTree(string serverName, Codice.CM.Common.RepId repId, long csetNumber, string cmpath, Codice.CM.Common.TreeOptions options);
        }
        /// <summary>
        /// Stored as mExpansionRulesMergeProvider and only handed to the applier.
        /// </summary>
        public interface IWorkingBranchProvider
        {
            Codice.CM.Common.BranchInfo TryGetWorkingBranch(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.Client.Commands.MountPointWithPath mount);
        }
        /// <summary>
        /// Bit flags combined with |; IsOptionEnabled tests each one. Without Stats, mStats is
        /// still created and its timers still started and stopped, but Initialize is not called.
        /// </summary>
        [System.Flags]
        public enum Options
        {
            None = 0,
            /// <summary>
            /// Inverted in ApplyServerChanges and passed to the applier as its disk-check switch,
            /// so setting it turns that check off.
            /// </summary>
            SkipCheckDiskChanges = 1,
            Stats = 2,
            /// <summary>
            /// When set, CalculateMergeInfo skips CheckNoCloakedRulesRequirement entirely.
            /// </summary>
            SkipCheckCloaked = 4,
        }
        /// <summary>
        /// Pair of snapshots: Current comes from the workspace tree, Target from the selector;
        /// equal changeset and repository mean up to date.
        /// </summary>
        private class FastUpdateInfo
        {
            public Codice.CM.Common.WorkspaceInfo WkInfo;
            public Codice.Client.BaseCommands.Update.SnapshotInfo Current;
            public Codice.Client.BaseCommands.Update.SnapshotInfo Target;
        }
        /// <summary>
        /// Output of CalculateMergeInfo and the whole input of ApplyServerChanges; the Result may
        /// gain readonly xlink entries before it is applied.
        /// </summary>
        private class FastUpdateMergeInfo
        {
            public Codice.CM.Common.WorkspaceInfo WkInfo;
            public Codice.CM.Common.MergeSource Source;
            public Codice.CM.Common.MergeResult Result;
            /// <summary>
            /// True when the target repository differs from the loaded one; it forces NeedUpdate to
            /// true and makes any transformer rule a blocking error.
            /// </summary>
            public bool bRepositoryChanged;
        }

        private Codice.Client.Commands.IWorkspaceTreeHandler mWkTreeHandler;
        private Codice.Client.Commands.ISelectorHandler mSelectorHandler;
        private Codice.Client.Commands.ITransactionManager mTrManager;
        private Codice.Client.Commands.IOperationsHandler mOpHandler;
        private FastUpdateCmdImpl.IMergeFinder mMergeFinder;
        private FastUpdateCmdImpl.ITreeProvider mTreeProvider;
        private FastUpdateCmdImpl.IConnectionProvider mConnProvider;
        private FastUpdateCmdImpl.IWorkingBranchProvider mExpansionRulesMergeProvider;
        /// <summary>
        /// May be null; then every stage proceeds and nothing is ever reported as cancelled.
        /// </summary>
        private FastUpdateProgress mProgress;
        private FastUpdateStats mStats;
        private Codice.Client.BaseCommands.Triggers.IFastUpdateTriggerRunner mTriggerRunner;

        public FastUpdateCmdImpl (Codice.Client.Commands.IWorkspaceTreeHandler wkTreeHandler, Codice.Client.Commands.ISelectorHandler selectorHandler, Codice.Client.Commands.IOperationsHandler opHandler, Codice.Client.Commands.ITransactionManager trManager, FastUpdateCmdImpl.IMergeFinder mergeFinder, FastUpdateCmdImpl.IWorkingBranchProvider expansionRulesMergeProvider, FastUpdateCmdImpl.ITreeProvider treeProvider, FastUpdateCmdImpl.IConnectionProvider connProvider, Codice.Client.BaseCommands.Triggers.IFastUpdateTriggerRunner triggerRunner, FastUpdateProgress updProgress, Codice.Client.Commands.ICmdNotifier notifier) : base (notifier)
        {
            // Only these five are checked; the trigger runner and progress are tested for null
            // where they are used.
            Codice.CM.Common.CmAssert.CheckForNullParams(new object[] { wkTreeHandler, selectorHandler, opHandler, mergeFinder, treeProvider });
            mWkTreeHandler = wkTreeHandler;
            mSelectorHandler = selectorHandler;
            mOpHandler = opHandler;
            mTrManager = trManager;
            mMergeFinder = mergeFinder;
            mExpansionRulesMergeProvider = expansionRulesMergeProvider;
            mTreeProvider = treeProvider;
            mConnProvider = connProvider;
            mTriggerRunner = triggerRunner;
            mProgress = updProgress;
        }

        /// <summary>
        /// ApplierResult stays null when the stage is refused, the run is cancelled, the workspace
        /// is up to date or no update is needed. Exceptions from requirement checks propagate after
        /// the lock is released and the Finished stage is set.
        /// </summary>
        public FastUpdateResult Update(Codice.CM.Common.WorkspaceInfo wkInfo, FastUpdateCmdImpl.Options options)
        {
            // Rejected before the lock is taken, so this exception leaves nothing to release; note
            // it asks CmConnection's handler, not mWkTreeHandler.
            if (Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler().IsGameUIWorkspace(wkInfo))
                throw new System.Exception(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.FastUpdCannotBePerformedInPartialWk));

            FastUpdateResult result = new FastUpdateResult();
            // result.Stats refers to the same object, so timers recorded later in the run show up
            // in the returned result.
            mStats = new FastUpdateStats();
            result.Stats = mStats;

            if (IsOptionEnabled(options, FastUpdateCmdImpl.Options.Stats))
                mStats.Initialize();

            // Taken before the current and target configurations are read, and released in the
            // finally block whatever happens inside.
            mTrManager.LockWorkspace(wkInfo, Codice.CM.Common.LockingOperationType.Update);

            // Declared outside the try so the after-update triggers can read the changeset ids
            // once the lock is released.
            FastUpdateCmdImpl.FastUpdateInfo updInfo;
            try
            {
                updInfo = CompileUpdateInfo(wkInfo);
                // Returning here still runs the finally block, but skips the disk statistics and
                // the after-update triggers.
                if (updInfo == null)
                    return result;

                // Also runs when the workspace is already up to date, since CompileUpdateInfo
                // returns the info in that case; both ids are then equal.
                if (mTriggerRunner != null)
                    mTriggerRunner.RunBeforeUpdateTriggers(wkInfo.ClientPath, updInfo.Current.ChangesetId, updInfo.Target.ChangesetId);

                result.ApplierResult = DoUpdate(updInfo, options);
            }
            finally
            {
                mTrManager.UnlockWorkspace(wkInfo);
                // The return value is ignored; the Finished stage is reported even after an
                // exception.
                SetStage(FastUpdateStage.Finished);
            }

            // Reached only when compilation produced info and nothing threw.
            mStats.CompileDiskStats();

            if (mTriggerRunner != null)
            {
                // The report may wrap a null applier result when DoUpdate found nothing to apply
                // or was cancelled.
                mTriggerRunner.RunAfterUpdateTriggers(wkInfo.ClientPath, new FastUpdateUpdatedItemsReport(wkInfo, result.ApplierResult), updInfo.Current.ChangesetId, updInfo.Target.ChangesetId);
            }

            return result;
        }

        /// <summary>
        /// Re-tests IsUpToDate because CompileUpdateInfo hands back an up-to-date info rather than
        /// null; each call posts the up-to-date message.
        /// </summary>
        private FastUpdateApplierResult DoUpdate(FastUpdateCmdImpl.FastUpdateInfo updInfo, FastUpdateCmdImpl.Options options)
        {
            if (IsUpToDate(updInfo))
                return null;

            FastUpdateCmdImpl.FastUpdateMergeInfo mergeInfo = CalculateMergeInfo(updInfo, IsOptionEnabled(options, FastUpdateCmdImpl.Options.SkipCheckCloaked));
            if (mergeInfo == null)
                return null;

            return ApplyServerChanges(mergeInfo, IsOptionEnabled(options, FastUpdateCmdImpl.Options.SkipCheckDiskChanges));
        }

        private bool IsOptionEnabled(FastUpdateCmdImpl.Options options, FastUpdateCmdImpl.Options option)
        {
            // True only when every bit of option is set in options. Example: options =
            // Stats|SkipCheckCloaked = 6; testing Stats (2) gives 6&2 = 2, true; testing
            // SkipCheckDiskChanges (1) gives 6&1 = 0, false. Testing None (0) is always true.
            return (options & option) == option;
        }

        /// <summary>
        /// Returns null when the progress refuses the stage or a cancel is seen between steps; the
        /// requirement checks may throw instead.
        /// </summary>
        private FastUpdateCmdImpl.FastUpdateInfo CompileUpdateInfo(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            mStats.StartTimer(FastUpdateStats.Timer.CompileInfo);
            try
            {
                if (!SetStage(FastUpdateStage.CompilingInfo))
                    return null;

                FastUpdateCmdImpl.FastUpdateInfo updInfo = new FastUpdateCmdImpl.FastUpdateInfo();
                updInfo.WkInfo = wkInfo;

                updInfo.Current = GetCurrentConfiguration(wkInfo);
                if (IsCancelled())
                    return null;

                updInfo.Target = GetTargetConfiguration(wkInfo);
                if (IsCancelled())
                    return null;

                // An up-to-date workspace skips the pending-merge and pending-change checks, so
                // local changes do not block a no-op update.
                if (IsUpToDate(updInfo))
                    return updInfo;

                // Throws on failure; the CompileInfo timer is still stopped by the finally block.
                CheckUpdateRequirement(updInfo);
                if (IsCancelled())
                    return null;

                return updInfo;
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.CompileInfo);
            }
        }

        /// <summary>
        /// The loaded changeset and the repository owning the workspace path, both read from the
        /// workspace tree handler.
        /// </summary>
        private Codice.Client.BaseCommands.Update.SnapshotInfo GetCurrentConfiguration(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            mStats.StartTimer(FastUpdateStats.Timer.GetCurrentConfiguration);
            try
            {
                return new Codice.Client.BaseCommands.Update.SnapshotInfo()
                {
                    ChangesetId = mWkTreeHandler.GetLoadedChangeset(wkInfo),
                    RepInfo = mWkTreeHandler.GetRepositoryFromPath(wkInfo.ClientPath)
                };
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.GetCurrentConfiguration);
            }
        }

        /// <summary>
        /// Where the selector says the workspace should be: its target changeset and repository.
        /// </summary>
        private Codice.Client.BaseCommands.Update.SnapshotInfo GetTargetConfiguration(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            mStats.StartTimer(FastUpdateStats.Timer.GetTargetConfiguration);
            try
            {
                return new Codice.Client.BaseCommands.Update.SnapshotInfo()
                {
                    ChangesetId = mSelectorHandler.GetTargetChangeset(wkInfo),
                    RepInfo = mSelectorHandler.GetTargetRepInfo(wkInfo)
                };
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.GetTargetConfiguration);
            }
        }

        /// <summary>
        /// Both the changeset id and the repository must match; on a match it also notifies the
        /// workspace path and changeset.
        /// </summary>
        private bool IsUpToDate(FastUpdateCmdImpl.FastUpdateInfo updInfo)
        {
            if (updInfo.Current.ChangesetId != updInfo.Target.ChangesetId)
                return false;

            // A matching changeset number in a different repository is not up to date: changeset
            // 10 in one repository against changeset 10 in another returns false here.
            if (!updInfo.Current.RepInfo.Equals(updInfo.Target.RepInfo))
                return false;

            NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateWkIsUpToDate),
                updInfo.WkInfo.ClientPath, updInfo.Current.ChangesetId));
            return true;
        }

        private void CheckUpdateRequirement(FastUpdateCmdImpl.FastUpdateInfo updInfo)
        {
            mStats.StartTimer(FastUpdateStats.Timer.CheckUpdateRequirements);
            try
            {
                CheckNoPendingMerges(updInfo.WkInfo);
                CheckNoPendingChangesRequirement(updInfo.WkInfo);
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.CheckUpdateRequirements);
            }
        }

        private void CheckNoPendingMerges(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            System.Collections.Generic.IDictionary<Codice.Client.Commands.MountPoint, System.Collections.Generic.IList<Codice.CM.Common.Merge.PendingMergeLink>> pendingMerges =
                mOpHandler.GetAllPendingMergeLinks(wkInfo);

            // Any key at all fails the check, even a mount point whose list of links is empty.
            if (pendingMerges == null || pendingMerges.Count == 0)
                return;

            throw new Codice.Client.Common.CmClientException("FAST_UPD_PENDING_MERGES_ERROR");
        }

        private void CheckNoPendingChangesRequirement(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            // Any pending change in the workspace blocks a fast update once an update is actually
            // needed.
            if (!mWkTreeHandler.HasChanges(wkInfo))
                return;

            throw new Codice.Client.Common.CmClientException("FAST_UPD_PENDING_CHANGES_ERROR");
        }

        /// <summary>
        /// Runs the checks in a fixed order, tests for cancellation after each, and returns null
        /// when the stage is refused, the run is cancelled or NeedUpdate finds nothing to do.
        /// Requirement failures throw.
        /// </summary>
        private FastUpdateCmdImpl.FastUpdateMergeInfo CalculateMergeInfo(FastUpdateCmdImpl.FastUpdateInfo updInfo, bool bSkipCloakedCheck)
        {
            mStats.StartTimer(FastUpdateStats.Timer.CalculateChanges);
            try
            {
                if (!SetStage(FastUpdateStage.CalculatingChanges))
                    return null;

                FastUpdateCmdImpl.FastUpdateMergeInfo mergeInfo = new FastUpdateCmdImpl.FastUpdateMergeInfo();
                mergeInfo.WkInfo = updInfo.WkInfo;
                // Computed before BuildMergeSource, which uses the same comparison to choose the
                // destination changeset.
                mergeInfo.bRepositoryChanged = !updInfo.Target.RepInfo.Equals(updInfo.Current.RepInfo);

                mergeInfo.Source = BuildMergeSource(updInfo);
                if (IsCancelled())
                    return null;

                mergeInfo.Result = CalculaMerge(mergeInfo.WkInfo, mergeInfo.Source);
                if (IsCancelled())
                    return null;

                // A null result with the same repository means nothing to apply, so DoUpdate
                // returns null.
                if (!NeedUpdate(mergeInfo))
                    return null;

                // Built from the target repository, because BuildMergeSource sets Source.repInfo
                // to Target.RepInfo.
                Codice.Client.Commands.MountPointWithPath rootMount =
                    Codice.Client.Commands.MountPointWithPath.BuildWorkspaceRootMountPoint(mergeInfo.Source.repInfo);

                // Runs before readonly xlinks are expanded, so only the top-level result and its
                // resolved writable xlinks are checked for conflicts.
                CheckNoConflicsRequirement(updInfo.WkInfo, rootMount, mergeInfo.Result);
                if (IsCancelled())
                    return null;

                if (!bSkipCloakedCheck)
                    CheckNoCloakedRulesRequirement(updInfo.WkInfo);
                // Tested even when the cloaked check was skipped.
                if (IsCancelled())
                    return null;

                // Adds entries to Result.ResultConflicts.ReadonlyXlinkConflicts, so the
                // transformer and lock checks below and the applier see the expanded result.
                ExplodeReadonlyChanges(updInfo.WkInfo, mergeInfo.Source, mergeInfo.Result);
                if (IsCancelled())
                    return null;

                CheckTransformerRestrictions(mergeInfo, rootMount);
                if (IsCancelled())
                    return null;

                // Checks file-system locks over the merge result with KeepDestination as the
                // resolution contributor; its outcome is not inspected here.
                Codice.Client.BaseCommands.Merge.FsLock.DetectFileSystemLocks.Check(
                    updInfo.WkInfo, rootMount, mergeInfo.Result, null,
                    new Codice.Client.BaseCommands.Merge.MergeResolutionOptions(
                        null, Codice.Client.Commands.MergeContributorType.KeepDestination, false, false),
                    Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler());
                if (IsCancelled())
                    return null;

                return mergeInfo;
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.CalculateChanges);
            }
        }

        /// <summary>
        /// No transformer rules means nothing to check. With rules, a repository change throws at
        /// once; otherwise the checker built from the rules validates every merge operation under
        /// the root mount.
        /// </summary>
        private void CheckTransformerRestrictions(FastUpdateCmdImpl.FastUpdateMergeInfo updMergeInfo, Codice.Client.Commands.MountPointWithPath mount)
        {
            mStats.StartTimer(FastUpdateStats.Timer.CheckTransformerRestrictions);
            try
            {
                System.Collections.Generic.IList<Codice.Client.Commands.TransformerRule.ExtendedTransformerRule> rules =
                    mWkTreeHandler.GetTransformerRules(updMergeInfo.WkInfo);

                if (rules == null || rules.Count == 0)
                    return;

                if (updMergeInfo.bRepositoryChanged)
                    throw new Codice.Client.Common.CmClientException("FAST_CHG_REP_NOT_ALLOWED_ON_TRANS_WK");

                Codice.Client.BaseCommands.Update.Fast.Transformers.FastTransfomerRulesRestrictionsChecker checker =
                    Codice.Client.BaseCommands.Update.Fast.Transformers.FastTransfomerRulesRestrictionsChecker.Build(rules);
                checker.CheckMergeOperations(mount, updMergeInfo.Result);
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.CheckTransformerRestrictions);
            }
        }

        /// <summary>
        /// Walks added items and items modified on the source, keeps only readonly xlinks (Writable
        /// false) and expands each one. Expansion recurses through ExplodeReadonlyChange, so nested
        /// readonly xlinks are handled depth-first. A cancel returns early and leaves the entries
        /// found so far in place.
        /// </summary>
        private void ExplodeReadonlyChanges(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.CM.Common.MergeSource source, Codice.CM.Common.MergeResult mergeResult)
        {
            mStats.StartTimer(FastUpdateStats.Timer.GetExtendedChanges);
            try
            {
                // Also ends the recursion when a nested xlink merge produced no result.
                if (mergeResult == null || mergeResult.ResultConflicts == null)
                    return;

                foreach (Codice.CM.Common.Merge.DiffChanged added in mergeResult.ResultConflicts.AddsToApply)
                {
                    if (IsCancelled())
                        return;

                    Codice.CM.Common.Merge.DiffXlinkChanged xlinkDiff = added as Codice.CM.Common.Merge.DiffXlinkChanged;
                    if (xlinkDiff == null || xlinkDiff.Xlink.Writable)
                        continue;

                    ExplodeReadonlyChange(wkInfo, source, mergeResult, xlinkDiff);
                }

                foreach (Codice.CM.Common.Merge.FileConflict modified in mergeResult.ResultConflicts.FilesModifiedOnSource)
                {
                    if (IsCancelled())
                        return;

                    // For modified files the source side of the conflict is what may be an xlink.
                    Codice.CM.Common.Merge.DiffXlinkChanged xlinkDiff = modified.Src as Codice.CM.Common.Merge.DiffXlinkChanged;
                    if (xlinkDiff == null || xlinkDiff.Xlink.Writable)
                        continue;

                    ExplodeReadonlyChange(wkInfo, source, mergeResult, xlinkDiff);
                }
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.GetExtendedChanges);
            }
        }

        /// <summary>
        /// Builds a merge source for the xlinked repository, finds its merge, expands readonly
        /// xlinks nested inside it, then records the whole thing on the parent result.
        /// </summary>
        private void ExplodeReadonlyChange(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.CM.Common.MergeSource source, Codice.CM.Common.MergeResult mergeResult, Codice.CM.Common.Merge.DiffXlinkChanged xlinkDiff)
        {
            bool bTargetRepositoryChanged = IsTargetRepositoryChanged(xlinkDiff, source.repInfo);

            Codice.CM.Common.MergeSource xlinkSource = new Codice.CM.Common.MergeSource();
            xlinkSource.repInfo = Codice.Client.Common.Xlinks.XlinkResolver.Get().GetRepositoryInfo(xlinkDiff.Xlink, source.repInfo);
            xlinkSource.srcCsetId = Codice.Client.Common.Xlinks.XlinkResolver.Get().GetChangesetId(xlinkDiff.Xlink, source.repInfo);
            // Example: the base xlink points at changeset 5 and the new one at 8 in the same
            // repository, giving src 8, dst 5 and ancestor 5. A newly added xlink (no BaseXlink)
            // or a changed target repository gives dst 0 and ancestor 0.
            xlinkSource.dstCsetId = (xlinkDiff.BaseXlink != null && !bTargetRepositoryChanged)
                ? Codice.Client.Common.Xlinks.XlinkResolver.Get().GetChangesetId(xlinkDiff.BaseXlink, source.repInfo)
                : 0L;
            xlinkSource.ancestorCsetId = xlinkSource.dstCsetId;
            xlinkSource.mergeOptions = Codice.CM.Common.MergeOptions.Manual | Codice.CM.Common.MergeOptions.Forced | Codice.CM.Common.MergeOptions.UseSecuredTrees;

            if (IsCancelled())
                return;

            // An xlink rooted at "/" goes straight to the merge finder; any other root is handed
            // to the subtree finder with that root path.
            Codice.CM.Common.MergeResult xlinkResult = xlinkDiff.Xlink.Root == "/"
                ? mMergeFinder.FindMerge(wkInfo, xlinkSource)
                : FastUpdateReadonlySubtreeMergeFinder.FindMerge(wkInfo, xlinkSource, xlinkDiff.Xlink.Root, mConnProvider, mMergeFinder);

            if (IsCancelled())
                return;

            // The nested entries land in xlinkResult's own ReadonlyXlinkConflicts, not in the
            // parent's list.
            ExplodeReadonlyChanges(wkInfo, xlinkSource, xlinkResult);

            if (IsCancelled())
                return;

            ExplodedReadonlyXlinkChange explodedChange = new ExplodedReadonlyXlinkChange(xlinkDiff, xlinkSource, xlinkResult, bTargetRepositoryChanged);
            // ResultConflicts is non-null here because ExplodeReadonlyChanges returns early
            // otherwise.
            mergeResult.ResultConflicts.ReadonlyXlinkConflicts.Add(explodedChange);
        }

        /// <summary>
        /// False for an added xlink, which has no base; otherwise compares the repository specs
        /// that base and new xlink resolve to, relative to the parent repository.
        /// </summary>
        private bool IsTargetRepositoryChanged(Codice.CM.Common.Merge.DiffXlinkChanged xlinkDiff, Codice.CM.Common.RepositoryInfo parentRepInfo)
        {
            if (xlinkDiff.BaseXlink == null)
                return false;

            Codice.CM.Common.RepositorySpec baseRepSpec = Codice.Client.Common.Xlinks.XlinkResolver.Get().GetValidRepositorySpec(xlinkDiff.BaseXlink, parentRepInfo);
            Codice.CM.Common.RepositorySpec repSpec = Codice.Client.Common.Xlinks.XlinkResolver.Get().GetValidRepositorySpec(xlinkDiff.Xlink, parentRepInfo);
            return !baseRepSpec.Equals(repSpec);
        }

        /// <summary>
        /// Merges the target changeset into the loaded one. Example: loaded 40, target 55 in the
        /// same repository gives src 55, dst 40 and ancestor 40; a different repository gives dst
        /// and ancestor 0.
        /// </summary>
        private Codice.CM.Common.MergeSource BuildMergeSource(FastUpdateCmdImpl.FastUpdateInfo updInfo)
        {
            Codice.CM.Common.MergeSource source = new Codice.CM.Common.MergeSource();
            source.repInfo = updInfo.Target.RepInfo;
            source.srcCsetId = updInfo.Target.ChangesetId;
            source.dstCsetId = source.repInfo.Equals(updInfo.Current.RepInfo) ? updInfo.Current.ChangesetId : 0L;
            source.ancestorCsetId = source.dstCsetId;
            source.mergeOptions = Codice.CM.Common.MergeOptions.Manual | Codice.CM.Common.MergeOptions.Forced | Codice.CM.Common.MergeOptions.UseSecuredTrees;
            return source;
        }

        /// <summary>
        /// Only times the merge finder call for the statistics.
        /// </summary>
        private Codice.CM.Common.MergeResult CalculaMerge(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.CM.Common.MergeSource mergeSource)
        {
            mStats.StartTimer(FastUpdateStats.Timer.GetBasicChanges);
            try
            {
                return mMergeFinder.FindMerge(wkInfo, mergeSource);
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.GetBasicChanges);
            }
        }

        /// <summary>
        /// A repository change needs an update even when the finder returned no result.
        /// </summary>
        private bool NeedUpdate(FastUpdateCmdImpl.FastUpdateMergeInfo mergeInfo)
        {
            if (mergeInfo.bRepositoryChanged)
                return true;

            return mergeInfo.Result != null;
        }

        private void CheckNoConflicsRequirement(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.Client.Commands.MountPointWithPath mount, Codice.CM.Common.MergeResult mergeResult)
        {
            mStats.StartTimer(FastUpdateStats.Timer.CheckChangesRequirements);
            try
            {
                if (mergeResult == null || mergeResult.ResultConflicts == null)
                    return;

                CheckNoConflicsRequirement(wkInfo, mount, mergeResult.ResultConflicts);
            }
            finally
            {
                // Runs on success, early return and exception alike, so the item finder is always
                // invalidated after this check.
                mWkTreeHandler.InvalidateItemFinder(wkInfo);
                mStats.StopTimer(FastUpdateStats.Timer.CheckChangesRequirements);
            }
        }

        /// <summary>
        /// Any file conflict, unsolved directory conflict, delete/delete or discarded add, delete
        /// or move warning, or a stopper among the discarded-changed warnings raises the same
        /// error. It then recurses into resolved writable xlinks that carry a nested result.
        /// </summary>
        private void CheckNoConflicsRequirement(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.Client.Commands.MountPointWithPath mount, Codice.CM.Common.Merge.MergeTreeResult conflicts)
        {
            if (conflicts.FileConflicts.Count > 0)
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");
            if (conflicts.GetUnsolvedDirectoryConflicts().Count > 0)
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");
            if (conflicts.DeleteDeleteWarnings.Count > 0)
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");
            if (conflicts.DiscardedAddsWarnings.Count > 0)
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");
            if (conflicts.DiscardedDeletesWarnings.Count > 0)
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");
            if (conflicts.DiscardedMovesWarnings.Count > 0)
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");

            if (DiscardedChangedWarningsUpdateChecker.ContainsStopperWarning(wkInfo, mount, conflicts.DiscardedChangedsWarnings, mWkTreeHandler))
            {
                throw new Codice.Client.Common.CmClientException("FAST_UPD_CONFLICTS_ERROR");
            }

            if (conflicts.WritableXlinkConflicts.Count == 0)
                return;

            // With no mount there is no resolver, and GetMountToCheckConflictsRequirement then
            // passes a null mount to every nested level.
            Codice.CM.Common.Merge.MergePathResolver pathResolver = mount == null
                ? null
                : Codice.Client.BaseCommands.Merge.MergePathResolverBuilder.BuildPathResolver(wkInfo, mount, mWkTreeHandler);

            foreach (Codice.Client.Commands.Merge.ClientWritableXlinkConflict conflict in conflicts.WritableXlinkConflicts)
            {
                // Unresolved writable xlink conflicts and those missing a source, result or
                // conflict set are skipped rather than treated as errors.
                if (!conflict.IsResolved())
                    continue;

                if (conflict.XlinkMergeSource == null)
                    continue;

                if (conflict.XlinkMergeResult == null)
                    continue;

                if (conflict.XlinkMergeResult.ResultConflicts == null)
                    continue;

                Codice.Client.Commands.MountPointWithPath xlinkMount = GetMountToCheckConflictsRequirement(mount, conflict, pathResolver);
                CheckNoConflicsRequirement(wkInfo, xlinkMount, conflict.XlinkMergeResult.ResultConflicts);
            }
        }

        /// <summary>
        /// Returns null when there is no mount or resolver, or when the xlink was added on the
        /// source; otherwise it builds the xlink's mount with its client path.
        /// </summary>
        private static Codice.Client.Commands.MountPointWithPath GetMountToCheckConflictsRequirement(Codice.Client.Commands.MountPointWithPath mount, Codice.Client.Commands.Merge.ClientWritableXlinkConflict conflict, Codice.CM.Common.Merge.MergePathResolver pathResolver)
        {
            if (mount == null || pathResolver == null)
                return null;

            if (conflict.Src.Status == Codice.CM.Common.Merge.Difference.DiffNodeStatus.Added)
                return null;

            return Codice.Client.BaseCommands.Merge.XlinkMountPointBuilder.BuildXlinkMountPointWithClientPath(conflict, mount.Mount, pathResolver);
        }

        /// <summary>
        /// Creates the cloaked-files filter for the workspace path and throws if any cloaked rules
        /// are defined for that path.
        /// </summary>
        private void CheckNoCloakedRulesRequirement(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            mStats.StartTimer(FastUpdateStats.Timer.CheckCloakedRestrictions);
            try
            {
                ICloakedFilter cloakedFilter = WkCloakedFilesFilter.CreateForWorkspace(
                    Codice.Client.BaseCommands.Config.GlobalConfig.Instance, wkInfo.ClientPath, true);

                if (!cloakedFilter.AreRulesDefinedForPath(wkInfo.ClientPath))
                    return;

                throw new Codice.Client.Common.CmClientException("FAST_UPD_CLOAKED_ERROR");
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.CheckCloakedRestrictions);
            }
        }

        /// <summary>
        /// Returns null when the progress refuses the ApplyingChanges stage; otherwise builds an
        /// applier with every collaborator and the stats, and returns what it produces.
        /// </summary>
        private FastUpdateApplierResult ApplyServerChanges(FastUpdateCmdImpl.FastUpdateMergeInfo mergeInfo, bool bSkipCheckDiskChanges)
        {
            mStats.StartTimer(FastUpdateStats.Timer.ApplyChanges);
            try
            {
                if (!SetStage(FastUpdateStage.ApplyingChanges))
                    return null;

                // The as-cast yields null when the current progress object is of another type, so
                // the applier may get a null sub-progress.
                FastUpdateApplierProgress applierProgress = mProgress == null
                    ? null
                    : mProgress.GetCurrentProgress() as FastUpdateApplierProgress;

                FastUpdateChangesApplier applier = new FastUpdateChangesApplier(
                    mergeInfo.WkInfo, mWkTreeHandler, mOpHandler, mTrManager, mTreeProvider,
                    mConnProvider, mExpansionRulesMergeProvider, mProgress, applierProgress,
                    mStats, !bSkipCheckDiskChanges);

                return applier.ApplyChanges(mergeInfo.Source, mergeInfo.Result, mergeInfo.bRepositoryChanged);
            }
            finally
            {
                mStats.StopTimer(FastUpdateStats.Timer.ApplyChanges);
            }
        }

        private bool IsCancelled()
        {
            if (mProgress == null)
                return false;

            return mProgress.IsCancelled();
        }

        /// <summary>
        /// With no progress every stage is allowed; otherwise the progress decides, and a false
        /// return makes the caller stop quietly with null.
        /// </summary>
        private bool SetStage(FastUpdateStage stage)
        {
            if (mProgress == null)
                return true;

            return mProgress.NextFastUpdateStage(stage);
        }
    }
    /// <summary>
    /// Wires the command to the handlers from CmConnection and TransactionManager.Get, with new
    /// default adapters built on each call.
    /// </summary>
    public class FastUpdateFactory
    {
        internal static FastUpdateCmdImpl BuildFastUpdateCmdImpl(FastUpdateProgress progress, Codice.Client.Commands.ICmdNotifier notifier)
        {
            return new FastUpdateCmdImpl(
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler(),
                Codice.Client.Common.CmConnection.Get().GetSelectorHandler(),
                Codice.Client.Common.CmConnection.Get().GetOperationsHandler(),
                Codice.CM.WorkspaceServer.TransactionManager.Get(),
                new MergeFinder(),
                new ExpansionRulesMergeProvider(),
                new TreeProvider(),
                new ConnectionProvider(),
                new Codice.Client.BaseCommands.Triggers.FastUpdateTriggerRunner(),
                progress,
                notifier);
        }
    }
    /// <summary>
    /// Explicit interface implementation, so FindMerge is reachable only through IMergeFinder. It
    /// builds merge-progress storage for the workspace and runs FindMerge.Find with a not-loaded
    /// root mount for the source repository and the workspace's changes tree.
    /// </summary>
    public class MergeFinder : FastUpdateCmdImpl.IMergeFinder
    {
        Codice.CM.Common.MergeResult FastUpdateCmdImpl.IMergeFinder.FindMerge(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.CM.Common.MergeSource source)
        {
            Codice.Client.BaseCommands.Merge.StoreMergeProgress storeMergeProgress = Codice.Client.BaseCommands.Merge.StoreMergeProgress.BuildForMerge(
                wkInfo,
                Codice.CM.WorkspaceServer.DataStore.Merge.MergeDataStoreFactory.BuildMergeProgressStorer(),
                Codice.CM.WorkspaceServer.DataStore.Merge.MergeDataStoreFactory.BuildMergesToCheckinStorer(),
                Codice.CM.WorkspaceServer.DataStore.Merge.MergeDataStoreFactory.BuildIncomingChangesProgress());

            return Codice.Client.BaseCommands.Merge.FindMerge.Find(
                wkInfo,
                source,
                Codice.Client.Commands.MountPoint.BuildNotLoadedRootMountPoint(source.repInfo.GetRepSpec()),
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo),
                storeMergeProgress,
                false,
                Codice.Client.Common.CmConnection.Get().GetOperationsHandler(),
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler(),
                null);
        }
    }
    /// <summary>
    /// Asks the server's item handler for the serialized changeset tree and returns its Data, or
    /// null when the server returned no tree.
    /// </summary>
    public class TreeProvider : FastUpdateCmdImpl.ITreeProvider
    {
        public Codice.CM.Common.Tree.TreeNode GetChangesetTree(string serverName, Codice.CM.Common.RepId repId, long csetNumber, string cmpath, Codice.CM.Common.TreeOptions options)
        {
            Codice.CM.Interfaces.IItemHandler itemHandler = Codice.Client.Common.CmConnection.Get().GetItemHandler(serverName);
            Codice.CM.Common.Serialization.SerializedTreeNode serializedTree = itemHandler.GetChangesetTree(repId, csetNumber, cmpath, options);

            if (serializedTree == null)
                return null;

            return serializedTree.Data;
        }
    }
    /// <summary>
    /// Forwards to the workspace tree handler from CmConnection.
    /// </summary>
    public class ExpansionRulesMergeProvider : FastUpdateCmdImpl.IWorkingBranchProvider
    {
        Codice.CM.Common.BranchInfo FastUpdateCmdImpl.IWorkingBranchProvider.TryGetWorkingBranch(Codice.CM.Common.WorkspaceInfo wkInfo, Codice.Client.Commands.MountPointWithPath mount)
        {
            return Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler().TryGetWorkingBranch(wkInfo, mount);
        }
    }
    /// <summary>
    /// Forwards to CmConnection's item handler for the given server.
    /// </summary>
    public class ConnectionProvider : FastUpdateCmdImpl.IConnectionProvider
    {
        public Codice.CM.Interfaces.IItemHandler GetItemHandler(string server)
        {
            return Codice.Client.Common.CmConnection.Get().GetItemHandler(server);
        }
    }
}
