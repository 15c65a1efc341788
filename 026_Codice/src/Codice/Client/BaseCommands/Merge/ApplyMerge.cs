/*
 * Applies a computed merge result to a workspace, either as an explicit merge (ProcessMerges) or
 * as incoming changes that move the workspace to a newer changeset (ProcessIncomingChanges). Both
 * entry points lock the workspace, check file system locks, build an UpdateProgress from the
 * conflict tree and call InternalProcessMerges.Run. Run applies, in order, directory conflicts,
 * directory operations, files modified only on source, file conflicts (merge mode only), FS
 * protections and writable xlink sub-merges, recording each step in StoreMergeProgress. For
 * incoming changes, once the root mount's merge counts as complete, RebaseWorkspace moves the
 * loaded changeset, the xlinks and the pending local changes onto the source changeset inside one
 * transaction, and the file conflicts stored per mount are then resolved. The constructor's fields
 * are shared by every instance method, and mProgress is replaced on each run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Triggers;
using Codice.Client.BaseCommands.Update;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Merge;
using Codice.CM.WorkspaceServer.Tree;
using Codice.Utils;
using IncomingChangesStorer = Codice.CM.WorkspaceServer.DataStore.IncomingChanges.StoreIncomingChanges;
using IncomingChangesTree = Codice.Client.BaseCommands.Merge.IncomingChanges;
using MergeApplier = Codice.Client.BaseCommands.Merge.ApplyMergeOperations;
using Codice.Client.BaseCommands.Merge.Restorer;
using Codice.Client.BaseCommands.Merge.FsLock;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Holds the workspace, handlers, stores and notifier given to the full constructor. The
    /// parameterless constructor leaves all of these null, so the processing methods depend on the
    /// full constructor having been used.
    /// </summary>
    public class ApplyMerge
    {
        /// <summary>
        /// Wraps DoProcessIncomingChanges with the before and after update triggers. The after
        /// triggers run only when processing returns normally, because an exception leaves this
        /// method before they are reached. They also receive a report built from allMerges that
        /// lists the updated items.
        /// </summary>
        public void ProcessIncomingChanges(
            MergeSource mergeSource,
            MergeResult mergesSubSet,
            MergeResult allMerges,
            MountPointWithPath mount,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            IList solvedConflicts,
            MergeResolutionOptions resolutionOptions)
        {
            // Decided once, from allMerges, so the before and after triggers are either both run
            // or both skipped for one call.
            bool bRunTriggers = ShouldRunUpdateTriggers(allMerges);

            // Read before processing because RebaseWorkspace sets mergeSource.dstCsetId to
            // srcCsetId. For example, with the workspace on changeset 10 and receiving 15, the
            // triggers get 10 to 15, while afterwards both fields hold 15.
            long fromChangeset = mergeSource.dstCsetId;
            long toChangeset = mergeSource.srcCsetId;

            if (bRunTriggers)
                TriggerManager.RunBeforeUpdateTriggers(
                    mergeSource.repInfo, mWkInfo.ClientPath,
                    fromChangeset, toChangeset);

            DoProcessIncomingChanges(
                mergeSource, mergesSubSet, allMerges, mount, solvedFiles,
                xMergeLauncher, solvedConflicts, resolutionOptions);

            if (bRunTriggers)
                TriggerManager.RunAfterUpdateTriggers(
                    mergeSource.repInfo, mWkInfo.ClientPath,
                    new IncomingChangesUpdatedItemsReport(mWkInfo, allMerges),
                    fromChangeset, toChangeset);
        }

        /// <summary>
        /// True only for a non-null result whose status is AncestorCalculated and that carries at
        /// least one ancestor changeset id. Every other status, a null array or an empty array
        /// gives false, so no triggers run.
        /// </summary>
        static bool ShouldRunUpdateTriggers(
            MergeResult mergeResult)
        {
            if (mergeResult == null ||
                mergeResult.ResultStatus != MergeResultStatus.AncestorCalculated)
                return false;

            return mergeResult.AncestorCsetIds != null &&
                mergeResult.AncestorCsetIds.Length > 0;
        }

        /// <summary>
        /// Does the incoming-changes work under the workspace lock. It first applies merges through
        /// Run in ApplyIncomingChanges mode, which leaves file conflicts pending. If that merge
        /// completes, it rebases the workspace and stores the file conflicts per mount. Finally it
        /// resolves the chosen file conflicts mount by mount, removing each processed one from the
        /// store.
        /// </summary>
        void DoProcessIncomingChanges(
            MergeSource mergeSource,
            MergeResult mergesSubSet,
            MergeResult allMerges,
            MountPointWithPath mount,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            IList solvedConflicts,
            MergeResolutionOptions resolutionOptions)
        {
            // Runs before the lock is taken, so a command that is not allowed on this workspace
            // fails without locking it.
            ApplicableWorkspaceCommandsChecker.CheckCommand(
                mWkInfo, WorkspaceCommandType.Standard);

            // A server probe made before locking. When the server cannot take cloaked information,
            // CloakedInfo is cleared on the caller's mergeSource. This means that UnloadCloaked
            // and the later DiffWithChanges calls never send cloaked rules.
            bool bCanUseCloakedInThisServer =
                CheckServerSupportsIncomingChangesWithCloaked(mergeSource.repInfo);

            if (!bCanUseCloakedInThisServer)
                mergeSource.CloakedInfo = null;

            // Start tick for the total time that the finally block logs. It also covers the early
            // return.
            int timeStart = Environment.TickCount;

            // Every path out of the try, including the early return and any exception, reaches the
            // finally block, which releases this lock.
            TransactionManager.Get().LockWorkspace(mWkInfo, LockingOperationType.IncomingChanges);
            try
            {
                // File system locks are checked under the workspace lock, before anything is
                // written to disk, and before allMerges is tested for null.
                DetectFileSystemLocks.Check(
                    mWkInfo, mount, allMerges, solvedConflicts, resolutionOptions,
                    mWorkspaceTreeHandler);

                // With nothing to apply, the method returns. The finally block still invalidates
                // the item finder and unlocks, and ProcessIncomingChanges still runs the after
                // triggers if they were due.
                if (allMerges == null || allMerges.ResultConflicts == null)
                    return;

                // Replaces the progress object that GetProgress hands out. This happens only after
                // the null check above, so an early return keeps the previous value.
                mProgress = BuildMergeProgress.FromMergeTreeResult(allMerges.ResultConflicts);

                List<FileConflictsPerMount> subSetFileConflictsPerMounts;
                // Returns the file conflicts of allMerges grouped by mount. Through the out
                // parameter, it also returns those of mergesSubSet for the same walk.
                List<FileConflictsPerMount> fileConflictsPerMounts = IncomingChanges.
                        WalkMergeResultForFileConflicts.Walk(
                            mergeSource,
                            allMerges,
                            mergesSubSet,
                            out subSetFileConflictsPerMounts);

                NotifyMergeMessages notifyMergesMsg = new NotifyMergeMessages(mCmdNotifier);

                InvolvedMounts mounts;

                // When both ids are equal, the directory stage, the rebase and the saving of
                // conflicts are skipped, and only the file-conflict loop below runs. This is the
                // case, for example, once an earlier RebaseWorkspace call on this same mergeSource
                // has set dstCsetId to srcCsetId.
                if (mergeSource.srcCsetId != mergeSource.dstCsetId)
                {
                    if (mergeSource.CloakedInfo != null)
                    {
                        // Items that the merge adds and that match the cloaked rules are unloaded
                        // before any merge operation is applied. This runs only when the cloaked
                        // information survived the server check.
                        UnloadCloaked.ForItemsAddedOnMerge(
                            mWkInfo, mount,
                            allMerges.ResultConflicts,
                            mergeSource.CloakedInfo.CloakedRules,
                            mWorkspaceTreeHandler, mOpHandler);
                    }

                    if (!bCanUseCloakedInThisServer)
                    {
                        // this means that the server is not "new enough" to support incoming changes
                        // with cloaked. We need to collect and download them manually

                        RestoreFilesAndDirectoriesNotOnDisk(
                            mWkInfo, mWorkspaceTreeHandler, mergesSubSet, allMerges, mount);
                    }

                    // Filled by Run with the changeset and mount of the root and of every writable
                    // xlink it recurses into. RebaseWorkspace then reloads the directory trees of
                    // exactly these mounts.
                    mounts = new InvolvedMounts();

                    // In ApplyIncomingChanges mode, Run does not resolve file conflicts and only
                    // records FS protections without touching the disk. The solved conflicts are
                    // copied into a new ArrayList, so the caller's list is left unchanged.
                    InternalProcessMerges.Run(
                        mWkInfo,
                        mergeSource,
                        mergesSubSet,
                        allMerges,
                        mount,
                        MergeMode.ApplyIncomingChanges,
                        solvedFiles,
                        xMergeLauncher,
                        new ArrayList(solvedConflicts),
                        resolutionOptions,
                        mStoreMergeProgress,
                        mStoreMergedChanges,
                        mNotifyMergeProgress,
                        mWorkspaceTreeHandler,
                        mOpHandler,
                        notifyMergesMsg,
                        mounts,
                        mProgress);

                    // The root mount counts as complete here when everything except file conflicts
                    // has been applied. Only then are the merge stores cleared and the workspace
                    // rebased onto the source changeset.
                    if (mStoreMergeProgress.IsCurrentMergeCompleted(mount.Mount, mergeSource))
                    {
                        IncomingChangesStorer.Progress.CleanIfNoPendingFileConflicts(mWkInfo);

                        MergesChangesDataStore.CleanAll(mWkInfo);

                        MergesToCheckinDataStore.CleanAll(mWkInfo);

                        // Runs its own transaction and rolls back and rethrows on failure. An
                        // exception here skips the saving of file conflicts below, and the lock is
                        // still released in finally.
                        RebaseWorkspace(
                            mWkInfo, mount, mergeSource, allMerges, mounts,
                            WorkspaceTreeHandler.Get());
                    }

                    // Saved for all mounts, and only when the changesets differ. The loop below
                    // then removes each conflict that it processes, so what stays stored is what
                    // is still pending.
                    IncomingChangesStorer.FileConflicts.Save(mWkInfo, fileConflictsPerMounts);
                }

                // With a subset given, only the subset's conflicts are resolved now, while the
                // full list saved above keeps the rest pending.
                List<FileConflictsPerMount> fileConflicts = mergesSubSet != null ?
                    subSetFileConflictsPerMounts : fileConflictsPerMounts;

                // Each mount is handled by ForIncomingChanges in its own main workspace
                // transaction. A failure on one mount stops the loop, so later mounts are not
                // processed in this call.
                foreach (FileConflictsPerMount info in fileConflicts)
                {
                    MergeApplier.ApplyFileConflicts.Result conflictResult =
                        InternalProcessMerges.ProcessFileConflicts.ForIncomingChanges(
                            mWkInfo,
                            info.MountId,
                            info.FileConflicts,
                            new ContributorsMapping(
                                info.SourceCsetId, info.DestinationCsetId, info.AncestorCsetIds, null),
                            resolutionOptions,
                            solvedFiles,
                            xMergeLauncher,
                            mStoreMergedChanges,
                            mNotifyMergeProgress,
                            notifyMergesMsg,
                            mWorkspaceTreeHandler,
                            mOpHandler);

                    // ForIncomingChanges returns null when the mount id no longer resolves or no
                    // item handler exists for its server. That mount's conflicts then stay stored
                    // untouched.
                    if (conflictResult == null)
                        continue;

                    // Processed conflicts are removed by mount and destination item id even when
                    // the result also carries an exception. Progress made before the failure is
                    // therefore kept before the exception is rethrown.
                    foreach (FileConflict fileConflict in conflictResult.ProcessedFileConflicts)
                    {
                        IncomingChangesStorer.FileConflicts.RemoveFileConflict(
                            mWkInfo, info.MountId, System.Convert.ToInt64(fileConflict.GetDstItemId()));
                    }

                    // Rethrown only after the store has been updated, so a rerun sees just the
                    // conflicts that are still pending.
                    if (conflictResult.Exception != null)
                        throw conflictResult.Exception;
                }
            }
            finally
            {
                // The workspace tree may have changed during processing, so the cached item finder
                // is dropped before the lock is released.
                mWorkspaceTreeHandler.InvalidateItemFinder(mWkInfo);

                TransactionManager.Get().UnlockWorkspace(mWkInfo);
                Log.Perf("Incoming Changes - TOTAL: {0}ms", ref timeStart);
            }
        }

        /// <summary>
        /// Moves the workspace onto the source changeset after the merge has been applied. It
        /// reloads the directory trees of the involved mounts, updates the loaded changeset and the
        /// xlinks, rebases the pending local changes mount by mount, and updates the selector. All
        /// of this happens in one workspace transaction: it is committed at the end, and on any
        /// exception it is rolled back and the exception rethrown.
        /// </summary>
        static void RebaseWorkspace(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            InvolvedMounts involvedMounts,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.IncomingChanges);

            try
            {
                // Loads the directory trees at the changesets that Run recorded and overrides the
                // revisions loaded for those mounts, pairing each mount with its changeset by
                // index.
                WorkspaceTreeHandler.Get().OverrideLoadedDirectoryRevisions(
                    wkInfo,
                    involvedMounts.MountPoints,
                    LoadDirectoryTrees.Load(
                        involvedMounts.MountPoints,
                        involvedMounts.Changesets),
                    false);

                // Maps each mount id, for the root and its xlinks, to the source, destination and
                // xlink data of its merge. Mounts without an entry are treated as not merged.
                IncomingChangesTree.MergeSourceByMount mergesByMount =
                    IncomingChangesTree.MergeSourceByMount.Build(
                        mount.Id, mergeSource, mergeResult);

                // Read before the loaded changeset changes. The same tree seeds the xlink resolver
                // and the per-mount split of changes below.
                Codice.Client.Commands.Tree.TreeChangedNode changedTree = wkTreeHandler.GetChangesTree(wkInfo);

                RebaseXlinkResolver rebaseXlinkResolver =
                    RebaseXlinkResolver.BuildResolver(changedTree);

                WorkspaceTreeHandler.Get().UpdateLoadedChangeset(wkInfo, mergeSource.srcCsetId);

                // Must run before ChangesByMount.Build, because that call reads the workspace
                // xlinks again and therefore sees the rebased ones.
                UpdateXlinkLoadedChangesets(
                    wkInfo, wkTreeHandler.GetWorkspaceXlinks(wkInfo),
                    mergesByMount, rebaseXlinkResolver);

                IncomingChangesTree.ChangesByMount changesByMount =
                    IncomingChangesTree.ChangesByMount.Build(
                        mount,
                        changedTree,
                        wkTreeHandler.GetWorkspaceXlinks(wkInfo));

                // Changes are cleared before the rebase writes the rebased set, and structure
                // changes are cleared after it.
                RebaseWorkspaceChanges.CleanChanges(wkInfo);

                RebaseAllWorkspaceChanges(
                    wkInfo,
                    changesByMount,
                    mergesByMount,
                    rebaseXlinkResolver,
                    wkTreeHandler);

                RebaseWorkspaceChanges.CleanStructureChanges(wkInfo);

                // Changes the caller's object, so later checks of srcCsetId against dstCsetId on
                // this mergeSource see them as equal.
                mergeSource.dstCsetId = mergeSource.srcCsetId;

                UpdateSelectorIfNeeded(mergeSource.repInfo, wkInfo);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// For each workspace xlink whose mount has a merge source, records the xlink's new
        /// changeset id and GUID both in the stored changes and in the resolver that the later
        /// rebase consults. Xlinks whose mount was not merged are left as they are.
        /// </summary>
        static void UpdateXlinkLoadedChangesets(
            WorkspaceInfo wkInfo,
            WorkspaceXlinkList wkXlinks,
            IncomingChangesTree.MergeSourceByMount mergeSourcesByMount,
            RebaseXlinkResolver rebaseXlinkResolver)
        {
            foreach (var wkXlink in wkXlinks.GetXLinksList())
            {
                IncomingChangesTree.MergeSourceByMount.Data mergeSource =
                    mergeSourcesByMount.Get(wkXlink.MountId);

                if (mergeSource == null)
                    continue;

                RebaseWorkspaceChanges.RebaseXlinkChangeset(
                    wkInfo,
                    wkXlink.Path,
                    mergeSource.SourceChangesetId,
                    mergeSource.Xlink.ChangesetGuid);

                rebaseXlinkResolver.RebaseXlink(
                    wkXlink.Path,
                    mergeSource.SourceChangesetId,
                    mergeSource.Xlink.ChangesetGuid,
                    mergeSource.Xlink.ExpansionRules);
            }
        }

        /// <summary>
        /// Rebases one mount's local changes. A mount without a merge source keeps its changes as
        /// they are. Otherwise, the server is asked for the diff from destination to source that
        /// takes the local changed tree into account, with the ReturnForApplying modifier and the
        /// mount's cloaked info. The local changes are then rebased onto that diff, using the
        /// working branch and a path resolver built over the workspace tree.
        /// </summary>
        static void RebaseMountChanges(
            WorkspaceInfo wkInfo,
            IncomingChangesTree.ChangesByMount changesByMount,
            IncomingChangesTree.MergeSourceByMount mergeSourcesByMount,
            RebaseXlinkResolver rebaseXlinkResolver,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            IncomingChangesTree.MergeSourceByMount.Data mergeSource =
                mergeSourcesByMount.Get(changesByMount.Mount.Id);

            if (mergeSource == null)
            {
                RebaseWorkspaceChanges.PreserveChanges(
                    wkInfo,
                    changesByMount.Mount.MountPath,
                    changesByMount.ChangedTree,
                    rebaseXlinkResolver);

                return;
            }

            // The item handler comes from the merge source's server, which for an xlinked mount
            // can be a different server from the root's.
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(mergeSource.RepInfo.Server);

            DiffResult diffResult = itemHandler.DiffWithChanges(
                mergeSource.RepInfo.Id,
                mergeSource.SourceChangesetId,
                mergeSource.DestinationChangesetId,
                null,
                new SerializedTreeChangedNode(
                    mergeSource.RepInfo.Id,
                    changesByMount.ChangedTree,
                    true),
                DiffModifiers.ReturnForApplying,
                mergeSource.CloakedInfo);

            RebaseWorkspaceChanges.Rebase(
                wkInfo,
                changesByMount.Mount,
                diffResult.Diffs,
                changesByMount.ChangedTree,
                wkTreeHandler.GetWorkingBranch(
                    wkInfo,
                    changesByMount.Mount).Id,
                new RebasePathResolver(
                    MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                        wkInfo,
                        changesByMount.Mount,
                        wkTreeHandler),
                    changesByMount.Mount),
                rebaseXlinkResolver);
        }

        /// <summary>
        /// Walks the mount tree depth first, so each parent mount is rebased before any of its
        /// children. For example, with root R, child A and grandchild B, the order is R, A, B.
        /// </summary>
        static void RebaseAllWorkspaceChanges(
            WorkspaceInfo wkInfo,
            IncomingChangesTree.ChangesByMount changesByMount,
            IncomingChangesTree.MergeSourceByMount mergeSourcesByMount,
            RebaseXlinkResolver rebaseXlinkResolver,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            RebaseMountChanges(
                wkInfo,
                changesByMount,
                mergeSourcesByMount,
                rebaseXlinkResolver,
                wkTreeHandler);

            foreach (IncomingChangesTree.ChangesByMount child in changesByMount.Children)
            {
                RebaseAllWorkspaceChanges(
                    wkInfo,
                    child,
                    mergeSourcesByMount,
                    rebaseXlinkResolver,
                    wkTreeHandler);
            }
        }

        /// <summary>
        /// Rewrites the workspace selector only when NeedsToUpdateSelector finds a branch entry
        /// with a changeset set. The replacement is the selector that
        /// SelectorBuilder.GetSelectorFromSmartBranch builds for that branch name. Dynamic
        /// workspaces take it through SetDynamicWkSelector.WithoutUpdate, and other workspaces
        /// through SetSelector.
        /// </summary>
        static void UpdateSelectorIfNeeded(RepositoryInfo repInfo, WorkspaceInfo wkInfo)
        {
            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

            WorkspaceSelector selector = selectorHandler.GetSelector(wkInfo, false);

            string branchName;
            if (!NeedsToUpdateSelector(selector, out branchName))
                return;

            string newSelector = SelectorBuilder.GetSelectorFromSmartBranch(repInfo, branchName);

            if (!IsDynamicWorkspace.Check(wkInfo))
            {
                selectorHandler.SetSelector(wkInfo, newSelector);
                return;
            }

            SetDynamicWkSelector.WithoutUpdate(wkInfo, newSelector, selectorHandler);
        }

        /// <summary>
        /// Returns the first item selector, across repository selectors in order, that has a branch
        /// with a non-empty changeset. For example, items [no branch], [branch "b1", changeset ""],
        /// [branch "b2", changeset "7"] yield true and "b2". When nothing matches, branchName is
        /// null and the result is false.
        /// </summary>
        static bool NeedsToUpdateSelector(
            WorkspaceSelector selector,
            out string branchName)
        {
            foreach (RepositorySelector reSelector in selector.Selectors)
            {
                foreach (ItemSelector itemSelector in reSelector.items)
                {
                    if (itemSelector.branch == null)
                        continue;

                    if (string.IsNullOrEmpty(itemSelector.branch.changeset))
                        continue;

                    branchName = itemSelector.branch.name;
                    return true;
                }
            }

            branchName = null;
            return false;
        }

        /// <summary>
        /// Probes the server with a DiffWithChanges call using changeset ids 0, null trees, no
        /// modifiers and an empty cloaked-rule set at "/". The result is ignored, and getting
        /// through the call counts as support. A pipe method-version exception means an older
        /// server, so the method returns false. Any other not-supported-method error becomes
        /// INCOMING_CHANGES_NOT_SUPPORTED for that server, and all other exceptions propagate
        /// unchanged.
        /// </summary>
        static bool CheckServerSupportsIncomingChangesWithCloaked(RepositoryInfo repInfo)
        {
            try
            {
                MergeCloakedInfo cloakedInfo = new MergeCloakedInfo();
                cloakedInfo.CloakedRules = new List<string>();
                cloakedInfo.MountPath = "/";

                CmConnection.Get().GetItemHandler(repInfo.Server).
                    DiffWithChanges(
                        repInfo.Id,
                        0,
                        0,
                        null,
                        null,
                        DiffModifiers.None,
                        cloakedInfo);

                return true;
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsPlasticPipeNotSupportedMethodVersionException(ex))
                    return false;

                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw new CmClientException(
                        "INCOMING_CHANGES_NOT_SUPPORTED",
                        repInfo.Server);
                }

                throw;
            }
        }

        public ApplyMerge() { }

        /// <summary>
        /// The progress notifier is wrapped in a NotifyMergeProgress here, once per instance, and
        /// shared by every run. cmdNotifier may be null, because NotifyMergeMessages ignores
        /// messages without one.
        /// </summary>
        public ApplyMerge(
            ICmdNotifier cmdNotifier,
            WorkspaceInfo wkInfo,
            StoreMergeProgress storeMergeProgress,
            StoreMergedChanges storeMergedChanges,
            IProgressNotifier progressNotifier,
            IWorkspaceTreeHandler opTreeHandler,
            IOperationsHandler opHandler)
        {
            mNotifyMergeProgress = new NotifyMergeProgress(progressNotifier);
            mWorkspaceTreeHandler = opTreeHandler;
            mOpHandler = opHandler;
            mWkInfo = wkInfo;
            mStoreMergeProgress = storeMergeProgress;
            mStoreMergedChanges = storeMergedChanges;
            mCmdNotifier = cmdNotifier;
        }

        /// <summary>
        /// Applies a merge in Merge mode under a Merge-type workspace lock. Missing files and
        /// directories are always restored first, whereas incoming changes restore them only for
        /// servers without cloaked support. Run then resolves file conflicts and applies FS
        /// protections in the same pass. Its bool result and the InvolvedMounts it fills are not
        /// used, because no rebase follows a merge.
        /// </summary>
        public virtual void ProcessMerges(
            MergeSource mergeSource,
            MergeResult mergesSubSet,
            MergeResult allMerges,
            MountPointWithPath mount,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            IList solvedConflicts,
            MergeResolutionOptions resolutionOptions)
        {
            int timeStart = Environment.TickCount;

            ApplicableWorkspaceCommandsChecker.CheckCommand(
                mWkInfo, WorkspaceCommandType.Standard);

            TransactionManager.Get().LockWorkspace(mWkInfo, LockingOperationType.Merge);
            try
            {
                DetectFileSystemLocks.Check(
                    mWkInfo, mount, allMerges, solvedConflicts, resolutionOptions,
                    mWorkspaceTreeHandler);

                if (allMerges == null ||
                    allMerges.ResultConflicts == null)
                    return;

                mProgress = BuildMergeProgress.FromMergeTreeResult(allMerges.ResultConflicts);

                // Restores the subset's items when a subset is given, and all merge items
                // otherwise, before any merge operation runs.
                RestoreFilesAndDirectoriesNotOnDisk(mWkInfo, mWorkspaceTreeHandler, mergesSubSet, allMerges, mount);

                NotifyMergeMessages notifyMergesMsg = new NotifyMergeMessages(mCmdNotifier);

                InternalProcessMerges.Run(
                    mWkInfo,
                    mergeSource,
                    mergesSubSet,
                    allMerges,
                    mount,
                    MergeMode.Merge,
                    solvedFiles,
                    xMergeLauncher,
                    new ArrayList(solvedConflicts),
                    resolutionOptions,
                    mStoreMergeProgress,
                    mStoreMergedChanges,
                    mNotifyMergeProgress,
                    mWorkspaceTreeHandler,
                    mOpHandler,
                    notifyMergesMsg,
                    new InvolvedMounts(),
                    mProgress);
            }
            finally
            {
                mWorkspaceTreeHandler.InvalidateItemFinder(mWkInfo);
                TransactionManager.Get().UnlockWorkspace(mWkInfo);
                Log.Perf("Merge - TOTAL: {0}ms", ref timeStart);
            }
        }

        /// <summary>
        /// Returns the progress built by the latest ProcessMerges or DoProcessIncomingChanges call
        /// that passed its null check. It is null before any such call.
        /// </summary>
        public UpdateProgress GetProgress()
        {
            return mProgress;
        }

        /// <summary>
        /// Checks that the command is allowed on this workspace and then delegates to the
        /// operations handler. No workspace lock is taken here.
        /// </summary>
        public MergeToResult MergeTo(MergeSource mergeSource, string comment)
        {
            ApplicableWorkspaceCommandsChecker.CheckCommand(
                mWkInfo, WorkspaceCommandType.Standard);

            return mOpHandler.OpMergeTo(mergeSource, comment);
        }

        /// <summary>
        /// Builds the link that StoreMergeProgress records for this merge: the ancestor changeset,
        /// the source changeset and the merge type derived from the merge source.
        /// </summary>
        static Codice.CM.Common.Merge.PendingMergeLink GetPendingMergeLink(MergeSource mergeSource)
        {
            MergeType mergeType = MergeTypeTranslator.GetMergeType(mergeSource);

            return new Codice.CM.Common.Merge.PendingMergeLink(mergeSource.ancestorCsetId,
                mergeSource.srcCsetId, mergeType);
        }

        /// <summary>
        /// Restores items that the merge needs but that are not on disk. It uses the subset when
        /// one is given, and all merges otherwise.
        /// </summary>
        static void RestoreFilesAndDirectoriesNotOnDisk(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            MergeResult mergesSubSet,
            MergeResult allMerges,
            MountPointWithPath mount)
        {
            MergeResult merge = mergesSubSet == null ?
                allMerges : mergesSubSet;

            RestoreMissingFilesAndDirectories.Restore(
                wkInfo, wkTreeHandler, mount, merge);
        }

        /// <summary>
        /// The shared merge pipeline for both modes, together with its helpers for copies, FS
        /// protections, file conflicts and path cleanup.
        /// </summary>
        internal static class InternalProcessMerges
        {
            /// <summary>
            /// Applies one mount's merge and then recurses into each resolved writable xlink as its
            /// own mount. It returns true only when StoreMergeProgress records the merge as
            /// complete. It returns false for an invalid merge, on cancellation between phases, or
            /// when the progress is still incomplete, so a writable xlink conflict is saved as
            /// processed only when its sub-merge returns true.
            /// </summary>
            internal static bool Run(
                WorkspaceInfo wkInfo,
                MergeSource mergeSource,
                MergeResult mergesSubSet,
                MergeResult allMerges,
                MountPointWithPath mount,
                MergeMode mergeMode,
                MergeSolvedFileConflicts solvedFiles,
                IToolLauncher xMergeLauncher,
                ArrayList solvedConflicts,
                MergeResolutionOptions resolutionOptions,
                StoreMergeProgress storeMergeProgress,
                StoreMergedChanges mergeChangesStorer,
                NotifyMergeProgress progressNotifier,
                IWorkspaceTreeHandler treeHandler,
                IOperationsHandler opHandler,
                INotifyMessage notifyMergeMsg,
                InvolvedMounts involvedMounts,
                UpdateProgress updateProgress)
            {
                int timeStart = Environment.TickCount;

                // The subset, when present, decides what is applied now, while completeness at the
                // end is measured against allMerges.
                MergeResult merge = mergesSubSet != null ? mergesSubSet : allMerges;

                Codice.CM.Common.Merge.PendingMergeLink pendingMergeLink =
                    GetPendingMergeLink(mergeSource);

                Log.Perf("Merge - GetPendingMergeLink: {0}ms", ref timeStart);

                // The start is recorded before validity is checked, so an invalid merge is still
                // marked as started for this mount.
                storeMergeProgress.StartMerge(mount.Mount, pendingMergeLink);

                if (!IsValidMerge(merge))
                    return false;

                treeHandler.GetWorkingBranch(wkInfo, mount);

                // With no conflict tree there is nothing to apply, so the merge is marked complete
                // at once. The mount is not added to involvedMounts in this case.
                if (merge.ResultConflicts == null)
                {
                    Log.CompletedMerge(mount.Mount, pendingMergeLink);

                    storeMergeProgress.CompleteMerge(mount.Mount, pendingMergeLink);
                    return true;
                }

                // Recorded before any operation, so RebaseWorkspace reloads this mount at the
                // source changeset even if a later phase stops early.
                involvedMounts.Add(mergeSource.srcCsetId, mount.Mount);

                // Accumulates milliseconds per phase across this run and its helpers; Log.Timers
                // prints them near the end.
                Timers timers = new Timers();

                WorkspaceNodeFinder wkNodeFinder = MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                    wkInfo, mount, treeHandler);

                MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                    mount, wkNodeFinder);

                // Gives the changes store the link of the merge in progress, so that the changes
                // recorded from here on belong to this mount and link.
                mergeChangesStorer.SetCurrentMergeLink(mount, pendingMergeLink);

                OperationsApplierPath operationsApplierPath =
                    new OperationsApplierPath(wkInfo, pathResolver);
 
                // Collects the paths registered while conflicts, operations and copies are
                // applied, so that CleanUnneededPathInUseProtections can revisit them at the end.
                MergeApplier.PathsInUse pathsInUse =
                    new MergeApplier.PathsInUse();
                ConflictPath.ICheckPathInUse checkPathInUse =
                    new CheckPathUsedInWorkspace(treeHandler);
                MergeApplier.MergeMoveAndDelete moveAndDelete =
                    new MergeApplier.MergeMoveAndDelete();
                MergeApplier.MergeWorkspaceOperations mergeWkOps =
                    new MergeApplier.MergeWorkspaceOperations(opHandler);
 
                // One applier is shared by the directory operations and the copies of files
                // modified on source, so both use the same path resolver, stores and
                // move-and-delete helper.
                MergeApplier.MergeOperationsApplier opsApplier = new MergeApplier.MergeOperationsApplier(
                    wkInfo, mergeSource,
                    mount, pathResolver,
                    new WritableXlinkConflictsFinder(merge),
                    wkNodeFinder,
                    mergeChangesStorer, timers,
                    storeMergeProgress, progressNotifier, notifyMergeMsg,
                    moveAndDelete, mergeWkOps,
                    treeHandler, operationsApplierPath, checkPathInUse);

                // DIRECTORIES
                progressNotifier.SetProgress(
                    new ProgressEventArgs(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ProcessingDirectoryConflicts)));

                // Copy is needed to avoid the enumeration is not valid on the next iteration
                // while removing elements from the filtered ArrayList
                solvedConflicts = new ArrayList(solvedConflicts);
                // dir conflicts with writable xlinks are processed in a separated phase
                FilterWritableXlinkConflicts(solvedConflicts);

                Log.Perf("Merge - FilterDirConflicts: {0}ms", ref timeStart);

                Log.Info("Begin process merge operations for merge: {0}", mount.Mount, pendingMergeLink);

                // Directory conflict application is skipped when no non-xlink conflicts remain
                // after filtering.
                if (solvedConflicts != null && solvedConflicts.Count > 0)
                {
                    MergeApplier.ApplyDirectoryConflicts.Apply(
                        wkInfo,
                        mount,
                        timers,
                        storeMergeProgress,
                        opsApplier,
                        operationsApplierPath,
                        notifyMergeMsg,
                        treeHandler,
                        solvedConflicts,
                        new List<Codice.CM.Common.Merge.DiffChanged>(merge.ResultConflicts.AddDependencies),
                        new List<Codice.CM.Common.Merge.DiffMoved>(merge.ResultConflicts.MoveDependencies),
                        wkNodeFinder,
                        pathResolver,
                        mergeChangesStorer,
                        pathsInUse,
                        updateProgress,
                        mergeWkOps,
                        MergeOptionsChecker.IsCherrypick(mergeSource.mergeOptions));
                }

                Log.Perf("Merge - ProcessDirConflicts: {0}ms", ref timeStart);

                progressNotifier.SetProgress(
                    new ProgressEventArgs(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ProcessingDirectoryOperations)));

                // Applied in both modes. Unlike file conflicts, directory operations are never
                // deferred.
                opsApplier.ProcessDirectoryOperations(merge, pathsInUse, mergeMode, updateProgress);

                Log.Perf("Merge - ProcessDirOperations: {0}ms", ref timeStart);

                // Cancellation is checked between phases. Returning false leaves the merge
                // unrecorded as complete, so it is not reported as finished.
                if (progressNotifier.Canceled)
                {
                    Log.CancelProcessMergeOperations(mount.Mount, pendingMergeLink);
                    return false;
                }

                if (merge.ResultConflicts.FilesModifiedOnSource != null
                    && merge.ResultConflicts.FilesModifiedOnSource.Count > 0)
                {
                    List<MergeApplier.ClassifyFilesModifiedOnSource.FileConflictToPromote> filesToPromoteToConflict;
                    List<Difference> copied;
                    List<FileConflict> copiedFileConflicts;
                    List<FileConflict> copiedXlinks;

                    // Splits the files modified only on source into four lists: files to promote
                    // to a file conflict, plain copies to download, copies that carry a file
                    // conflict, and copied xlinks.
                    MergeApplier.ClassifyFilesModifiedOnSource.Classify(
                        wkInfo,
                        mount,
                        merge.ResultConflicts.FilesModifiedOnSource,
                        resolutionOptions,
                        operationsApplierPath,
                        progressNotifier,
                        notifyMergeMsg,
                        timers,
                        treeHandler,
                        out filesToPromoteToConflict,
                        out copied,
                        out copiedFileConflicts,
                        out copiedXlinks);

                    if (progressNotifier.Canceled)
                        return false;

                    // Promotion happens only in Merge mode. In incoming changes, the files to
                    // promote are ignored.
                    if (mergeMode == MergeMode.Merge)
                    {
                        List<FileConflict> filesPromoted = new List<FileConflict>();

                        foreach (MergeApplier.ClassifyFilesModifiedOnSource.FileConflictToPromote file in filesToPromoteToConflict)
                            filesPromoted.Add(
                                PromoteCopiedToFileConflict(file.WorkspacePath, file.Conflict, notifyMergeMsg, treeHandler, timers));

                        // Added to the merge's own conflict list, so ForMerge below resolves the
                        // promoted files in this same run.
                        if (filesPromoted.Count > 0)
                            merge.ResultConflicts.FileConflicts.AddRange(filesPromoted);
                    }

                    // Failed copies are removed from copiedFileConflicts inside this call, so the
                    // save below covers only copies that succeeded, plus the xlinks.
                    DownloadFilesModifiedOnSource(
                        wkInfo,
                        mount,
                        copied,
                        copiedFileConflicts,
                        copiedXlinks,
                        opsApplier,
                        mergeChangesStorer,
                        pathsInUse,
                        updateProgress,
                        mergeWkOps,
                        operationsApplierPath,
                        mergeSource.mergeOptions,
                        timers);

                    // Copied xlinks are saved together with the copied file conflicts, so progress
                    // counts them as processed.
                    copiedFileConflicts.AddRange(copiedXlinks);

                    storeMergeProgress.SaveFileConflicts(mount.Mount, copiedFileConflicts);
                }

                Log.Perf("Merge - ProcessModifiedOnSource: {0}ms", ref timeStart);

                if (progressNotifier.Canceled)
                {
                    Log.CancelProcessMergeOperations(mount.Mount, pendingMergeLink);
                    return false;
                }

                // Clears the current file name shown by progress once the per-file phases of this
                // mount are over.
                updateProgress.SetCurrentFile(string.Empty);

                // In ApplyIncomingChanges mode, file conflicts are left for
                // DoProcessIncomingChanges, which resolves them per mount from the stored lists.
                if (mergeMode == MergeMode.Merge)
                {
                    ProcessFileConflicts.ForMerge(
                        wkInfo,
                        mount,
                        mergeSource,
                        merge,
                        resolutionOptions,
                        operationsApplierPath,
                        solvedFiles,
                        xMergeLauncher,
                        storeMergeProgress,
                        mergeChangesStorer,
                        progressNotifier,
                        notifyMergeMsg,
                        treeHandler,
                        opHandler);

                    Log.Perf("Merge - ProcessFileConflicts: {0}ms", ref timeStart);
                }

                if (progressNotifier.Canceled)
                {
                    Log.CancelProcessMergeOperations(mount.Mount, pendingMergeLink);
                    return false;
                }

                ProcessFsProtections(
                    wkInfo,
                    mount,
                    merge.ResultConflicts.FSProtectionsToApply,
                    mergeMode,
                    storeMergeProgress,
                    mergeChangesStorer,
                    notifyMergeMsg,
                    mergeWkOps,
                    operationsApplierPath,
                    timers);

                Log.Perf("Merge - ProcessFsProtections: {0}ms", ref timeStart);

                if (progressNotifier.Canceled)
                {
                    Log.CancelProcessMergeOperations(mount.Mount, pendingMergeLink);
                    return false;
                }

                Log.Info("End process merge operations for merge: {0}", mount.Mount, pendingMergeLink);

                // The working branch is only looked up when there are writable xlink conflicts.
                // Otherwise it is left null, since only UpdateWritableXlink uses it.
                BranchInfo brWorking =
                    merge.ResultConflicts.WritableXlinkConflicts.Count == 0 ?
                    null : treeHandler.TryGetWorkingBranch(wkInfo, mount);

                List<DirectoryConflict> processedXlinkConflicts = new List<DirectoryConflict>();
                foreach (ClientWritableXlinkConflict wConflict in merge.ResultConflicts.WritableXlinkConflicts)
                {
                    // Unresolved conflicts, and conflicts without their own merge source, are
                    // skipped and therefore never saved as processed.
                    if (!wConflict.IsResolved())
                        continue;

                    if (wConflict.XlinkMergeSource == null)
                        continue;

                    // Builds the xlink's mount with its client path, resolved through this mount's
                    // path resolver.
                    MountPointWithPath xlinkMount =
                        XlinkMountPointBuilder.BuildXlinkMountPointWithClientPath(
                        wConflict, mount.Mount, pathResolver);

                    // Expansion rules and FS protection are updated before the recursive run, so
                    // the sub-merge works against the updated xlink.
                    UpdateWritableXlink(
                        mount, xlinkMount, wConflict, brWorking,
                        mergeWkOps, mergeChangesStorer, operationsApplierPath);

                    // Recurses with the same mode, storers and involvedMounts, so the xlinked
                    // mount's changeset is also recorded for the rebase.
                    if (Run(
                        wkInfo,
                        wConflict.XlinkMergeSource,
                        wConflict.XlinkMergeSubSetResult,
                        wConflict.XlinkMergeResult,
                        xlinkMount,
                        mergeMode,
                        solvedFiles,
                        xMergeLauncher,
                        new ArrayList(wConflict.ResolvedConflicts),
                        resolutionOptions,
                        storeMergeProgress,
                        mergeChangesStorer,
                        progressNotifier,
                        treeHandler,
                        opHandler,
                        notifyMergeMsg,
                        involvedMounts,
                        updateProgress))
                    {
                        processedXlinkConflicts.Add(wConflict);
                    }
                }

                Log.Perf("Merge - ProcessXlinkConflicts: {0}ms", ref timeStart);

                // Saved even when empty, and only conflicts whose sub-merge completed are
                // included.
                storeMergeProgress.SaveDirectoryConflicts(mount.Mount, processedXlinkConflicts);

                CleanUnneededPathInUseProtections(
                    pathsInUse.GetPaths(),
                    operationsApplierPath,
                    wkNodeFinder,
                    moveAndDelete,
                    checkPathInUse);

                Log.Timers(timers);

                // Merge mode needs everything, file conflicts included. Incoming changes accept
                // pending file conflicts, since those are resolved later from the store.
                bool bCompleted = mergeMode == MergeMode.Merge ?
                        storeMergeProgress.IsCompleted(mount.Mount, allMerges) :
                        storeMergeProgress.IsCompletedExceptForFileConflicts(mount.Mount, allMerges);

                if (bCompleted)
                {
                    Log.CompletedMerge(mount.Mount, pendingMergeLink);

                    storeMergeProgress.CompleteMerge(mount.Mount, pendingMergeLink);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// In ApplyIncomingChanges mode, all FS protection diffs are recorded as done without
            /// touching the disk. In Merge mode, they are applied through FSProtections.Process.
            /// The applied ones are logged, and the discarded ones are notified and logged. The
            /// returned list, which holds both the applied and the discarded diffs, is what gets
            /// saved as done.
            /// </summary>
            static void ProcessFsProtections(
                WorkspaceInfo wkInfo,
                MountPointWithPath mount,
                List<Codice.CM.Common.Merge.DiffChanged> allFsProtectionDiffs,
                MergeMode mergeMode,
                StoreMergeProgress storeMergeProgress,
                StoreMergedChanges mergeChangesStorer,
                INotifyMessage notifyMergeMsg,
                MergeApplier.MergeWorkspaceOperations wkOps,
                OperationsApplierPath operationsApplierPath,
                Timers timers)
            {
                if (mergeMode == MergeMode.ApplyIncomingChanges)
                {
                    storeMergeProgress.SaveDifferences(mount.Mount, allFsProtectionDiffs);
                    return;
                }

                List<Codice.CM.Common.Merge.DiffChanged> discardedFsProts;
                List<Codice.CM.Common.Merge.DiffChanged> appliedDifferences =
                    FSProtections.Process(
                        wkInfo,
                        allFsProtectionDiffs,
                        operationsApplierPath,
                        mergeChangesStorer,
                        wkOps,
                        timers,
                        notifyMergeMsg,
                        out discardedFsProts);

                Log.SetItemFSProtections(appliedDifferences);

                NotifyDiscardedFSProtections(
                    discardedFsProts,
                    mount.RepSpec,
                    notifyMergeMsg);

                Log.DiscardedFSProtections(discardedFsProts);

                storeMergeProgress.SaveDifferences(mount.Mount, appliedDifferences);
            }

            /// <summary>
            /// A null result and the InvalidInterval, AncestorNotFound and NotConnected statuses
            /// are invalid. Every other status, AncestorCalculated included, is accepted.
            /// </summary>
            static bool IsValidMerge(MergeResult merges)
            {
                if (merges == null)
                    return false;

                return merges.ResultStatus != MergeResultStatus.InvalidInterval &&
                    merges.ResultStatus != MergeResultStatus.AncestorNotFound &&
                    merges.ResultStatus != MergeResultStatus.NotConnected;
            }

            /// <summary>
            /// Iterates from the end so that removing index i never shifts an element that has not
            /// been visited yet. For example, [A, X1, X2] removes X2 at i=2, then X1 at i=1,
            /// leaving [A].
            /// </summary>
            static void FilterWritableXlinkConflicts(IList solvedConflicts)
            {
                for (int i = solvedConflicts.Count - 1; i >= 0; i--)
                {
                    if (!(solvedConflicts[i] is ClientWritableXlinkConflict))
                        continue;

                    solvedConflicts.RemoveAt(i);
                }
            }

            /// <summary>
            /// Downloads the copies and copied xlinks in one main workspace transaction. The
            /// transaction and the merge changes are committed in finally, even if a download
            /// throws. It returns early only when there are no copies and no xlinks, whatever
            /// processedFileConflicts holds.
            /// </summary>
            static void DownloadFilesModifiedOnSource(
                WorkspaceInfo wkInfo,
                MountPointWithPath mount,
                List<Codice.CM.Common.Merge.Difference> copied,
                List<FileConflict> processedFileConflicts,
                List<FileConflict> copiedXlinks,
                MergeApplier.MergeOperationsApplier opsApplier,
                StoreMergedChanges mergeChangesStorer,
                MergeApplier.PathsInUse pathsInUse,
                UpdateProgress updateProgress,
                MergeApplier.MergeWorkspaceOperations wkOps,
                OperationsApplierPath operationsApplierPath,
                MergeOptions mergeOptions,
                Timers timers)
            {
                if (copied.Count == 0 && copiedXlinks.Count == 0)
                    return;

                TransactionManager.Get().CreateMainWorkspaceTransaction(wkInfo, LockingOperationType.Merge);
                try
                {
                    // Downloads overwrite existing files and continue past per-file exceptions,
                    // and the failures come back in failedCopies. ForceLock is added for
                    // cherrypick, interval and IsSubstractive merges.
                    MergeApplier.CopyOperationsApplier.MergeDownloadOptions downloadOptions =
                        MergeApplier.CopyOperationsApplier.MergeDownloadOptions.AllowOverwrite |
                        MergeApplier.CopyOperationsApplier.MergeDownloadOptions.ContinueOnException;

                    if (MergeOptionsChecker.IsCherrypick(mergeOptions) ||
                        MergeOptionsChecker.IsInterval(mergeOptions) ||
                        MergeOptionsChecker.IsSubstractive(mergeOptions))
                    {
                        downloadOptions = downloadOptions | MergeApplier.CopyOperationsApplier.MergeDownloadOptions.ForceLock;
                    }

                    List<Difference> failedCopies;
                    opsApplier.ProcessCopies(
                        copied,
                        downloadOptions,
                        MergeChangeType.Replaced,
                        pathsInUse,
                        updateProgress,
                        out failedCopies);

                    // Drops the conflicts whose source diff failed to download, so that they are
                    // not saved as processed.
                    RemoveFailedCopiesFromFileConflicts(processedFileConflicts, failedCopies);

                    ProcessCopiedXlinks(
                        copiedXlinks,
                        mount.RepSpec,
                        wkOps,
                        mergeChangesStorer,
                        operationsApplierPath,
                        timers,
                        updateProgress);
                }
                finally
                {
                    TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);

                    mergeChangesStorer.CommitMergeChanges();
                }
            }

            /// <summary>
            /// Turns a source-only change into a file conflict against the workspace's current
            /// revision at wkPath. The elapsed time is added to CheckIfPromoted even when the
            /// method throws.
            /// </summary>
            static FileConflict PromoteCopiedToFileConflict(
                string wkPath,
                FileConflict fileConflict,
                INotifyMessage mergeNotifier,
                IWorkspaceTreeHandler treeHandler,
                Timers timers)
            {
                int timeStart = Environment.TickCount;
                try
                {
                    // The notification is sent before the lookup, so it also appears when the
                    // destination is missing and the method throws.
                    mergeNotifier.NotifyMsg(
                        string.Format(BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.CopyMergePromoted),
                                fileConflict.Src.Path));

                    // The destination node must exist at the workspace path. The new diff takes
                    // its revision and the parent's item id, with status Changed.
                    WorkspaceTreeNode dstNode =
                        treeHandler.WkGetWorkspaceTreeNode(wkPath);

                    // This localized exception propagates out of Run and stops the merge for this
                    // mount.
                    if (dstNode == null)
                        throw new Exception(
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.DestinationRevisionNotFound));

                    WorkspaceTreeNode dstParentNode =
                        treeHandler.WkGetWorkspaceTreeNode(
                            PathHelper.GetParentPath(wkPath));

                    DiffChanged updatedDiff = new DiffChanged(
                        dstNode.RevInfo,
                        fileConflict.Src.ItemFSProtection,
                        wkPath,
                        dstParentNode.RevInfo.ItemId,
                        Codice.CM.Common.Merge.Difference.DiffNodeStatus.Changed);

                    // The source diff is kept as it is, and only the destination side is the newly
                    // built diff.
                    return new FileConflict(fileConflict.Src, updatedDiff);
                }
                finally
                {
                    timers.UpdateTimer(timeStart, ref timers.CheckIfPromoted);
                }
            }

            /// <summary>
            /// Merges the xlink's expansion rules from the conflict and applies them at the xlink's
            /// workspace path. It records the xlink GUID as merged and commits that record at once.
            /// When the source changed the item's FS protection, the new protection is set on disk
            /// and also recorded as a workspace operation on the same path.
            /// </summary>
            static void UpdateWritableXlink(
                MountPointWithPath mount,
                MountPointWithPath xlinkMount,
                ClientWritableXlinkConflict wConflict,
                BranchInfo workingBrInfo,
                MergeApplier.MergeWorkspaceOperations wkOps,
                StoreMergedChanges changesStorer,
                OperationsApplierPath operationsApplierPath)
            {
                IList<Codice.CM.Common.Tree.ExpansionRule> mergedExpansionRules =
                    ExpansionRulesMergeResolver.MergeExpansionRulesFromWritableXlinkConflict(
                        mount.RepSpec,
                        xlinkMount.RepSpec,
                        xlinkMount.MountPath,
                        wConflict, workingBrInfo);

                // we need the workspace path for the UpdateXlinkExpansionRules operation

                string wkPath = operationsApplierPath.GetWorkspacePath(xlinkMount.MountPath);

                wkOps.UpdateXlinkExpansionRules(wkPath, mergedExpansionRules);

                // The GUID is recorded with revision -1, and the changes are committed before any
                // FS protection work, so the record survives a failure in those calls.
                changesStorer.MergedItem(wConflict.Src.Xlink.GUID, -1);
                changesStorer.CommitMergeChanges();

                if (!wConflict.Src.IsItemFSProtectionChanged)
                    return;

                BaseServices.SetItemFSProtection(
                    wkPath, true, wConflict.Src.ItemFSProtection, true);

                wkOps.OpSetItemFsProtection(
                    new string[] { wkPath },
                    new int[] { wConflict.Src.ItemFSProtection });
            }

            /// <summary>
            /// For each failed copy, removes the first conflict, searching from the end, whose
            /// SrcDiff matches by the != operator. For example, conflicts [c0(d1), c1(d2), c2(d1)]
            /// with failures [d1] lose only c2.
            /// </summary>
            static void RemoveFailedCopiesFromFileConflicts(
                List<FileConflict> fileConflicts,
                List<Difference> failedCopies)
            {
                // A null or empty failure list leaves the conflicts as they are.
                if (failedCopies == null)
                    return;

                if (failedCopies.Count == 0)
                    return;

                foreach (Difference failedCopy in failedCopies)
                {
                    for (int i = fileConflicts.Count - 1; i >= 0; i--)
                    {
                        FileConflict fileConflict = fileConflicts[i];

                        if (fileConflict.SrcDiff != failedCopy)
                            continue;

                        fileConflicts.RemoveAt(i);
                        break;
                    }
                }
            }

            /// <summary>
            /// Builds three parallel lists, one entry per copied xlink and in the same order: the
            /// workspace path, the client xlink converted from the source diff's Xlink, and the FS
            /// protection. These are applied together through
            /// CopyOperationsApplier.ProcessChangedXlinks. Each entry's Src is read as a
            /// DiffXlinkChanged, and each xlink counts as one applied operation in the progress.
            /// </summary>
            internal static void ProcessCopiedXlinks(
                IList<FileConflict> copiedXlinks,
                Codice.CM.Common.RepositorySpec repSpec,
                MergeApplier.MergeWorkspaceOperations wkOps,
                StoreMergedChanges changesStorer,
                OperationsApplierPath operationsApplierPath,
                Timers timers,
                UpdateProgress updateProgress)
            {
                List<string> paths = new List<string>();
                List<Codice.Client.Commands.Xlinks.ClientXlink> clientXlinks = new List<Codice.Client.Commands.Xlinks.ClientXlink>();
                List<int> itemFsProtections = new List<int>();

                foreach (FileConflict diff in copiedXlinks)
                {
                    Codice.CM.Common.Tree.Xlink xlink =
                        (diff.Src as DiffXlinkChanged).Xlink;

                    Codice.Client.Commands.Xlinks.ClientXlink cXlink =
                        XlinkResolver.Get().ConvertXlinkToClientXlink(xlink, repSpec);

                    clientXlinks.Add(cXlink);

                    paths.Add(operationsApplierPath.GetDiffWkPath(diff.Src));
                    itemFsProtections.Add(diff.Src.ItemFSProtection);
                    updateProgress.AddAppliedOperation();
                }

                MergeApplier.CopyOperationsApplier.ProcessChangedXlinks(
                    paths, clientXlinks, itemFsProtections,
                    wkOps, changesStorer, timers);

                // Log.CopiedXlinks pairs entries by index, so it depends on the three lists having
                // the same length.
                Log.CopiedXlinks(paths, clientXlinks, itemFsProtections);
            }

            /// <summary>
            /// Copies the untyped conflict array into a typed list. The foreach casts each element
            /// to FileConflict, so any other element type throws InvalidCastException.
            /// </summary>
            static List<FileConflict> Cast(MergeConflictArray array)
            {
                List<FileConflict> fileConflicts = new List<FileConflict>();

                foreach (FileConflict fc in array)
                    fileConflicts.Add(fc);

                return fileConflicts;
            }

            /// <summary>
            /// Sends one message per discarded FS protection diff. The item is named by its path,
            /// or by its item id when the path is null or empty, and the message adds the changeset
            /// from GetDiffChangeset together with the localized not-loaded reason.
            /// </summary>
            static void NotifyDiscardedFSProtections(
                List<Codice.CM.Common.Merge.DiffChanged> discarded,
                Codice.CM.Common.RepositorySpec repSpec,
                INotifyMessage mergeNotifier)
            {
                foreach (Codice.CM.Common.Merge.DiffChanged diff in discarded)
                {
                    string itemDescriptor = string.IsNullOrEmpty(diff.Path) ?
                        diff.ItemId.ToString() : diff.Path;
                    string changeset = MergeApplier.GetDiffChangeset.Get(diff, repSpec);
                    string msg = string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DiscardedFsProtectionFormat),
                        itemDescriptor,
                        changeset,
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DiscardedMergeNotloaded));

                    mergeNotifier.NotifyMsg(msg);
                }
            }

            /// <summary>
            /// Revisits each path recorded in PathsInUse. An item that is no longer loaded is
            /// skipped. The item's current file name must still equal the name from NewPath;
            /// otherwise it is left alone. When the names match, a free path built from the
            /// original file name in the current directory is computed with
            /// ConflictPath.GetNotUsedPath. The item is moved there only when
            /// ConflictPath.IsSmallerPathInUse returns true for the current name against the free
            /// path's file name.
            /// </summary>
            static void CleanUnneededPathInUseProtections(
                List<MergeApplier.PathsInUse.Path> pathsInUse,
                OperationsApplierPath operationsApplierPath,
                WorkspaceNodeFinder wkNodeFinder,
                MergeApplier.MergeMoveAndDelete moveAndDelete,
                ConflictPath.ICheckPathInUse checkPathInUse)
            {
                foreach (MergeApplier.PathsInUse.Path pathInUse in pathsInUse)
                {
                    string wkPath = operationsApplierPath.GetWorkspacePath(
                        wkNodeFinder.GetItemPath(pathInUse.ItemId));

                    // A null workspace path means that the item cannot be placed in the workspace
                    // now, so nothing is moved.
                    if (wkPath == null)
                        continue;

                    string pathInUseCurrentName = Path.GetFileName(wkPath);
                    string pathInUseNewName = Path.GetFileName(pathInUse.NewPath);

                    // Only the file names are compared, so the check ignores which directory the
                    // item now sits in.
                    if (pathInUseCurrentName != pathInUseNewName)
                        continue;

                    string candidateMovePath = Path.Combine(
                        Path.GetDirectoryName(wkPath),
                        Path.GetFileName(pathInUse.OriginalPath));

                    string safePath = ConflictPath.GetNotUsedPath(candidateMovePath, checkPathInUse);

                    if (!ConflictPath.IsSmallerPathInUse(
                        pathInUseNewName, Path.GetFileName(safePath)))
                    {
                        continue;
                    }

                    moveAndDelete.Move(wkPath, safePath);
                }
            }

            /// <summary>
            /// Resolves file conflicts in one main workspace transaction, either per stored mount
            /// (ForIncomingChanges) or for the whole merge in one pass (ForMerge).
            /// </summary>
            internal class ProcessFileConflicts
            {
                /// <summary>
                /// Resolves the stored conflicts of one mount. The mount is looked up by id, and
                /// null is returned when neither the mount nor an item handler for its server can
                /// be found. Checked-out destination revisions are refreshed before the conflicts
                /// are applied in ApplyIncomingChanges mode. The transaction is committed in
                /// finally even when Apply throws.
                /// </summary>
                internal static MergeApplier.ApplyFileConflicts.Result ForIncomingChanges(
                    WorkspaceInfo wkInfo,
                    MountPointId mountId,
                    List<FileConflict> fileConflicts,
                    ContributorsMapping contributorsMapping,
                    MergeResolutionOptions resolutionOptions,
                    MergeSolvedFileConflicts solvedFiles,
                    IToolLauncher xMergeLauncher,
                    StoreMergedChanges changesStorer,
                    NotifyMergeProgress progressNotifier,
                    INotifyMessage notifyMergeMsg,
                    IWorkspaceTreeHandler treeHandler,
                    IOperationsHandler opHandler)
                {
                    MountPointWithPath mountPoint = treeHandler.GetMountPointFromId(
                        wkInfo, mountId, true);

                    if (mountPoint == null)
                        return null;

                    IItemHandler itemHandler = CmConnection.Get().GetItemHandler(mountPoint.RepSpec.Server);

                    if (itemHandler == null)
                    {
                        MergeApplier.Notify.CantLocateItemHandler(notifyMergeMsg);
                        return null;
                    }

                    WorkspaceNodeFinder wkNodeFinder = MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                        wkInfo, mountPoint, treeHandler);

                    MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                        mountPoint, wkNodeFinder);

                    OperationsApplierPath operationsApplierPath =
                        new OperationsApplierPath(wkInfo, pathResolver);

                    TransactionManager.Get().CreateMainWorkspaceTransaction(
                        wkInfo,
                        LockingOperationType.IncomingChanges);
                    try
                    {
                        // Must run before Apply, so conflicts on files checked out locally take
                        // the checked-out revision as their destination.
                        UpdateFileConflictCheckedOutDestinationRevisions.Update(
                            wkInfo, treeHandler, fileConflicts, operationsApplierPath);

                        return MergeApplier.ApplyFileConflicts.Apply(
                            mountPoint.Mount.Id,
                            mountPoint.RepSpec,
                            wkInfo,
                            opHandler,
                            itemHandler,
                            changesStorer,
                            progressNotifier,
                            notifyMergeMsg,
                            MergeMode.ApplyIncomingChanges,
                            fileConflicts,
                            contributorsMapping,
                            resolutionOptions,
                            operationsApplierPath,
                            solvedFiles,
                            xMergeLauncher);
                    }
                    finally
                    {
                        TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);
                    }
                }

                /// <summary>
                /// Checks out and resolves all file conflicts of the merge, including any promoted
                /// earlier in Run. It returns without doing anything when there is no conflict
                /// tree, the conflict list is null or empty, or no item handler exists. An
                /// exception carried by the result is rethrown only after finally has committed the
                /// transaction and the merge changes and saved the processed conflicts, so partial
                /// progress is kept.
                /// </summary>
                internal static void ForMerge(
                    WorkspaceInfo wkInfo,
                    MountPointWithPath mount,
                    MergeSource mergeSource,
                    MergeResult merges,
                    MergeResolutionOptions resolutionOptions,
                    OperationsApplierPath operationsApplierPath,
                    MergeSolvedFileConflicts solvedFiles,
                    IToolLauncher xMergeLauncher,
                    StoreMergeProgress storeMergeProgress,
                    StoreMergedChanges changesStorer,
                    NotifyMergeProgress progressNotifier,
                    INotifyMessage notifyMergeMsg,
                    IWorkspaceTreeHandler treeHandler,
                    IOperationsHandler opHandler)
                {
                    if (merges.ResultConflicts == null)
                        return;

                    if (merges.ResultConflicts.FileConflicts == null)
                        return;

                    if (merges.ResultConflicts.FileConflicts.Count == 0)
                        return;

                    IItemHandler itemHandler =
                        CmConnection.Get().GetItemHandler(mount.RepSpec.Server);

                    if (itemHandler == null)
                    {
                        MergeApplier.Notify.CantLocateItemHandler(
                            notifyMergeMsg);

                        return;
                    }

                    // Built from the whole merge source and result, unlike incoming changes, which
                    // build one mapping per mount from the stored changesets.
                    ContributorsMapping contributorsMapping =
                        ContributorsMapping.Create(mergeSource, merges);

                    MergeApplier.ApplyFileConflicts.Result conflictResult = null;

                    TransactionManager.Get().CreateMainWorkspaceTransaction(
                        wkInfo,
                        LockingOperationType.Merge);
                    try
                    {
                        List<FileConflict> fileConflicts =
                            InternalProcessMerges.Cast(merges.ResultConflicts.FileConflicts);

                        MergeApplier.CheckoutFileConflicts.Checkout(
                            wkInfo, mount, mergeSource, fileConflicts,
                            resolutionOptions, operationsApplierPath,
                            opHandler, treeHandler, itemHandler);

                        conflictResult = MergeApplier.ApplyFileConflicts.Apply(
                            mount.Mount.Id,
                            mount.RepSpec,
                            wkInfo,
                            opHandler,
                            itemHandler,
                            changesStorer,
                            progressNotifier,
                            notifyMergeMsg,
                            MergeMode.Merge,
                            fileConflicts,
                            contributorsMapping,
                            resolutionOptions,
                            operationsApplierPath,
                            solvedFiles,
                            xMergeLauncher);

                        if (conflictResult.Exception != null)
                            throw conflictResult.Exception;
                    }
                    finally
                    {
                        TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);

                        changesStorer.CommitMergeChanges();

                        // Null only when Checkout or Apply threw before returning a result, and
                        // then no processed conflicts are saved.
                        if (conflictResult != null)
                        {
                            storeMergeProgress.SaveFileConflicts(
                                mount.Mount, conflictResult.ProcessedFileConflicts);
                        }
                    }
                }

                /// <summary>
                /// Before incoming-changes conflicts are applied, replaces the destination side of
                /// each conflict whose file is checked out in the workspace.
                /// </summary>
                internal class UpdateFileConflictCheckedOutDestinationRevisions
                {
                    internal static void Update(
                        WorkspaceInfo wkInfo,
                        IWorkspaceTreeHandler treeHandler,
                        List<FileConflict> fileConflicts,
                        OperationsApplierPath operationsApplierPath)
                    {
                        // Conflicts whose source diff has no workspace path are left unchanged.
                        foreach (FileConflict fileConflict in fileConflicts)
                        {
                            string diffPath = operationsApplierPath.GetDiffWkPath(fileConflict.Src);
                            if (string.IsNullOrEmpty(diffPath))
                                continue;

                            UpdateFileConflictRevision(wkInfo, treeHandler, fileConflict, diffPath);
                        }
                    }

                    /// <summary>
                    /// Acts only when the path has a changed node, the node is checked out, and the
                    /// conflict has a destination. A clone of the checked-out revision then becomes
                    /// the conflict's destination.
                    /// </summary>
                    static void UpdateFileConflictRevision(
                        WorkspaceInfo wkInfo,
                        IWorkspaceTreeHandler treeHandler,
                        FileConflict fileConflict,
                        string path)
                    {
                        Codice.Client.Commands.Tree.TreeChangedNode changedNode =
                            treeHandler.GetChangedNodeForPath(wkInfo, path);

                        if (changedNode == null)
                            return;

                        if (!changedNode.CheckedOut)
                            return;

                        if (fileConflict.Dst == null)
                            return;

                        RevisionInfo checkedOutRevision =
                            RevisionInfoCloner.CloneRevision(changedNode.RevInfo);

                        // Set on the clone only, so the tree node's own revision keeps its id.
                        checkedOutRevision.Id = -1;

                        fileConflict.SetDestinationRevisionInfo(checkedOutRevision);
                    }
                }
            }

            /// <summary>
            /// Applies merged FS protection changes to disk and to the workspace in Merge mode.
            /// </summary>
            internal static class FSProtections
            {
                /// <summary>
                /// Returns the diffs to save as handled: those applied and those discarded because
                /// the item has no workspace path. A diff whose disk change throws is in neither
                /// list and is only notified. For example, with A unloaded, B failing and C fine,
                /// discarded is [A], the result is [A, C], and only C is checked out.
                /// </summary>
                internal static List<Codice.CM.Common.Merge.DiffChanged> Process(
                    WorkspaceInfo wkInfo,
                    List<Codice.CM.Common.Merge.DiffChanged> fsProtsToApply,
                    OperationsApplierPath operationsApplierPath,
                    StoreMergedChanges mergeChangesStorer,
                    MergeApplier.MergeWorkspaceOperations wkOps,
                    Timers timers,
                    INotifyMessage mergeNotifier,
                    out List<Codice.CM.Common.Merge.DiffChanged> discardedFsProts)
                {
                    discardedFsProts = new List<Codice.CM.Common.Merge.DiffChanged>();

                    if (fsProtsToApply == null || fsProtsToApply.Count == 0)
                        return new List<Codice.CM.Common.Merge.DiffChanged>();

                    List<Codice.CM.Common.Merge.DiffChanged> appliedDifferences =
                        new List<Codice.CM.Common.Merge.DiffChanged>();
                    List<string> paths =
                        new List<string>();
                    List<int> itemFSProtections =
                        new List<int>();

                    foreach (Codice.CM.Common.Merge.DiffChanged diff in fsProtsToApply)
                    {
                        string wkPath = operationsApplierPath.GetDiffWkPath(diff);
                        if (string.IsNullOrEmpty(wkPath))
                        {
                            discardedFsProts.Add(diff);
                            appliedDifferences.Add(diff);
                            continue;
                        }

                        if (!ProtectedSetItemFsProtectionOnDisk(wkPath, diff.ItemFSProtection,
                                diff.IsDirectory, mergeNotifier))
                            continue;

                        paths.Add(wkPath);
                        itemFSProtections.Add(diff.ItemFSProtection);
                        appliedDifferences.Add(diff);

                        // Recorded as replaced with revision -1 as soon as the disk change
                        // succeeds, before the checkout transaction below.
                        mergeChangesStorer.ReplacedItem(diff.ItemId, -1);
                    }

                    // When no loaded item was applied only the discarded items are returned, so
                    // they are still saved as handled.
                    if (paths.Count == 0)
                        return appliedDifferences;

                    // The checkout and the protection update share one main transaction, which is
                    // committed in finally even if either call throws.
                    string[] pathsArray = paths.ToArray();

                    TransactionManager.Get().CreateMainWorkspaceTransaction(wkInfo,
                        LockingOperationType.Merge);
                    try
                    {
                        wkOps.OpCheckout(pathsArray, Commands.OpCheckoutOptions.None);

                        MergeApplier.CopyOperationsApplier.SetItemFSProtections(
                            paths, itemFSProtections, wkOps, timers);
                    }
                    finally
                    {
                        TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);
                    }

                    return appliedDifferences;
                }

                /// <summary>
                /// On Windows, directories are left untouched and files only lose their read-only
                /// attribute, so the itemFSProtection value is not used there. On other platforms,
                /// the full protection is set, and the logs print this value in octal.
                /// </summary>
                internal static void SetItemFsProtectionOnDisk(
                    string path,
                    int itemFSProtection,
                    bool bIsdirectory)
                {
                    if (PlatformIdentifier.IsWindows())
                    {
                        if (bIsdirectory)
                            return;

                        BaseServices.SetNonReadOnlyAttributes(path);
                        return;
                    }

                    BaseServices.SetItemFSProtection(
                        path, bIsdirectory, itemFSProtection, true);
                }

                /// <summary>
                /// Turns any exception from the disk change into a localized message with the path
                /// and the exception text, and returns false so that the caller skips this item.
                /// </summary>
                static bool ProtectedSetItemFsProtectionOnDisk(
                    string path,
                    int itemFSProtection,
                    bool bIsdirectory,
                    INotifyMessage mergeNotifier)
                {
                    try
                    {
                        SetItemFsProtectionOnDisk(
                            path, itemFSProtection, bIsdirectory);

                        return true;
                    }
                    catch (Exception ex)
                    {
                        mergeNotifier.NotifyMsg(
                            string.Format(BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.FsProtectionCannotBeApplied),
                                path, ex.Message));

                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Per-phase totals in milliseconds. They are plain fields so UpdateTimer can add to them
        /// by ref, and each starts at zero for every Run.
        /// </summary>
        internal class Timers
        {
            internal int ProcessDirectoryConflicts = 0;
            internal int ProcessDirectoryConflictsDependencies = 0;
            internal int ProcessDirectoryOperations = 0;
            internal int GetSortedOperations = 0;
            internal int CheckIfPromoted = 0;
            internal int ProcessModifiedOnSource = 0;
            internal int LoadNewRevisions = 0;
            internal int DownloadNewRevisions = 0;
            internal int SetItemFSProtections = 0;

            /// <summary>
            /// Adds the time elapsed since ini to the given total. For example, ini=1000 and
            /// TickCount=1250 add 250.
            /// </summary>
            internal void UpdateTimer(int ini, ref int timer)
            {
                timer += (Environment.TickCount - ini);
            }
        }

        /// <summary>
        /// Two parallel lists: index i pairs a changeset with the mount that was merged to it.
        /// Duplicates are kept, since Add does not check for them.
        /// </summary>
        public class InvolvedMounts
        {
            internal void Add(long cset, MountPoint mountPoint)
            {
                Changesets.Add(cset);
                MountPoints.Add(mountPoint);
            }

            internal readonly List<MountPoint> MountPoints = new List<MountPoint>();
            internal readonly List<long> Changesets = new List<long>();
        }

        static class Log
        {
            /// <summary>
            /// Logs the milliseconds since tickCount and moves tickCount to now, so successive
            /// calls time consecutive phases. For example, a start of 5000 and a call at 5300 log
            /// 300, and the next phase is measured from 5300.
            /// </summary>
            internal static void Perf(string msg, ref int tickCount)
            {
                int timeEnd = Environment.TickCount;
                mPerfLog.InfoFormat(msg, timeEnd - tickCount);
                tickCount = timeEnd;
            }

            internal static void CancelProcessMergeOperations(
                MountPoint mount,
                Codice.CM.Common.Merge.PendingMergeLink pendingMergeLink)
            {
                // The link description is built only when info logging is enabled.
                if (!mLog.IsInfoEnabled())
                    return;

                mLog.InfoFormat("Cancel process merge operations for merge: {0}",
                    MergeLinkLog.Get(mount, pendingMergeLink));
            }

            internal static void CompletedMerge(
                MountPoint mount,
                Codice.CM.Common.Merge.PendingMergeLink pendingMergeLink)
            {
                if (!mLog.IsInfoEnabled())
                    return;

                mLog.InfoFormat("Completed merge: {0}",
                    MergeLinkLog.Get(mount, pendingMergeLink));
            }

            /// <summary>
            /// Unlike the other info helpers, this one does not check whether info logging is
            /// enabled before formatting.
            /// </summary>
            internal static void Info(
                string msg,
                MountPoint mount,
                Codice.CM.Common.Merge.PendingMergeLink mergeLink)
            {
                mLog.InfoFormat(msg, MergeLinkLog.Get(mount, mergeLink));
            }

            internal static void CopiedXlinks(
                List<string> paths,
                List<Codice.Client.Commands.Xlinks.ClientXlink> clientXlinks,
                List<int> itemFsProtections)
            {
                if (!mLog.IsInfoEnabled())
                    return;

                for (int i = 0; i < paths.Count; i++)
                {
                    Codice.Client.Commands.Xlinks.ClientXlink xlink = clientXlinks[i];
                    int itemFsProtection = itemFsProtections[i];

                    mLog.InfoFormat("Copied xlink '{0}' ({1}) target {2} with FS protection {3}",
                        paths[i],
                        xlink.GUID,
                        xlink.GetReadableSpec(),
                        itemFsProtection == -1 ?
                            "-" : Convert.ToString(itemFsProtection, 8));
                }
            }

            internal static void Timers(Timers timers)
            {
                if (!mLog.IsInfoEnabled())
                    return;

                mLog.InfoFormat(
                    "ProcessDirectoryConflicts: {0}ms",
                    timers.ProcessDirectoryConflicts);

                mLog.InfoFormat(
                    "ProcessDirectoryConflictsDependencies: {0}ms",
                    timers.ProcessDirectoryConflictsDependencies);

                mLog.InfoFormat(
                    "GetSortedOperations: {0}ms",
                    timers.GetSortedOperations);

                mLog.InfoFormat(
                    "ProcessDirectoryOperations: {0}ms",
                    timers.ProcessDirectoryOperations);

                mLog.InfoFormat(
                    "CheckIfPromoted: {0}ms",
                    timers.CheckIfPromoted);

                mLog.InfoFormat(
                    "LoadNewRevisions: {0}ms",
                    timers.LoadNewRevisions);

                mLog.InfoFormat(
                    "DownloadNewRevisions: {0}ms",
                    timers.DownloadNewRevisions);

                mLog.InfoFormat(
                    "SetItemFSProtections: {0}ms",
                    timers.SetItemFSProtections);
            }

            internal static void SetItemFSProtections(List<Codice.CM.Common.Merge.DiffChanged> fsProtectionProcessed)
            {
                if (!mLog.IsInfoEnabled())
                    return;

                foreach (Codice.CM.Common.Merge.DiffChanged diff in fsProtectionProcessed)
                {
                    mLog.InfoFormat(
                        "Set FS protection {0} for item '{1}' ({2})",
                        diff.ItemFSProtection == -1 ?
                        "-" : Convert.ToString(diff.ItemFSProtection, 8),
                        diff.Path,
                        diff.ItemId);
                }
            }

            /// <summary>
            /// Logs one line per discarded diff, in the same octal form, without checking whether
            /// info logging is enabled first.
            /// </summary>
            internal static void DiscardedFSProtections(List<Codice.CM.Common.Merge.DiffChanged> discarded)
            {
                foreach (Codice.CM.Common.Merge.DiffChanged diff in discarded)
                    mLog.InfoFormat("Discarded FS protection {0} to apply because the item '{1}' ({2}) is not loaded on the workspace",
                        diff.ItemFSProtection == -1 ?
                        "-" : Convert.ToString(diff.ItemFSProtection, 8),
                        diff.Path,
                        diff.ItemId);
            }

            /// <summary>
            /// The "Merge" logger takes the step and timer logs, and the "Performance" logger takes
            /// the phase durations that Perf writes.
            /// </summary>
            static readonly ILog mLog = LogManager.GetLogger("Merge");
            static ILog mPerfLog = LogManager.GetLogger("Performance");
        }

        /// <summary>
        /// Applies the merge an update calculated (the workspace's changes against the changeset
        /// it updates to) through UpdateMerger, with this merge's workspace, handlers and
        /// notifier.
        /// </summary>
        public void PerformUpdateMerge(MergeSource mergeSource, MergeResult mergeResult)
        {
            // A new message adapter wraps mCmdNotifier on each call, so a null notifier simply
            // silences the messages.
            UpdateMerger.PerformUpdateMerge(
                mWkInfo,
                new NotifyMergeMessages(mCmdNotifier),
                mOpHandler,
                mWorkspaceTreeHandler,
                mergeSource,
                mergeResult);
        }

        /// <summary>
        /// Adapts ICmdNotifier to INotifyMessage. Each method does nothing when the notifier is
        /// null, so the merge code can send messages without checking for it.
        /// </summary>
        class NotifyMergeMessages : INotifyMessage
        {
            internal NotifyMergeMessages(ICmdNotifier notifier)
            {
                mCmdNotifier = notifier;
            }

            void INotifyMessage.NotifyMerge(string msg, params object[] rawFields)
            {
                if (mCmdNotifier == null)
                    return;

                mCmdNotifier.NotifyRawMessage(msg, rawFields);
            }

            void INotifyMessage.NotifyMsg(string msg)
            {
                if (mCmdNotifier == null)
                    return;

                mCmdNotifier.NotifyMessage(msg);
            }

            void INotifyMessage.NotifyRawError(string msg, params object[] rawFields)
            {
                if (mCmdNotifier == null)
                    return;

                mCmdNotifier.NotifyRawError(msg, rawFields);
            }

            ICmdNotifier mCmdNotifier;
        }

        /// <summary>
        /// The message sink used throughout the merge pipeline: plain messages, raw merge messages
        /// with fields, and raw errors with fields.
        /// </summary>
        public interface INotifyMessage
        {
            void NotifyMsg(string msg);
            void NotifyMerge(string msg, params object[] rawFields);
            void NotifyRawError(string msg, params object[] rawFields);
        }

        /// <summary>
        /// Merge resolves file conflicts and applies FS protections inside Run.
        /// ApplyIncomingChanges defers file conflicts to the stored per-mount lists, records FS
        /// protections without applying them, and lets completion ignore pending file conflicts.
        /// </summary>
        public enum MergeMode
        {
            Merge,
            ApplyIncomingChanges
        }

        /// <summary>
        /// Set by each processing run after its null check and returned by GetProgress.
        /// </summary>
        UpdateProgress mProgress;
        IWorkspaceTreeHandler mWorkspaceTreeHandler;
        WorkspaceInfo mWkInfo;
        /// <summary>
        /// Records which merges and conflicts are done per mount. It decides whether Run completes
        /// and whether incoming changes rebase the workspace.
        /// </summary>
        StoreMergeProgress mStoreMergeProgress;
        /// <summary>
        /// Receives the changes applied by the merge, and is committed at several points in the
        /// pipeline.
        /// </summary>
        StoreMergedChanges mStoreMergedChanges;
        readonly NotifyMergeProgress mNotifyMergeProgress;
        readonly IOperationsHandler mOpHandler;
        /// <summary>
        /// May be null; every message then goes through NotifyMergeMessages, which ignores it.
        /// </summary>
        readonly ICmdNotifier mCmdNotifier;
    }
}
