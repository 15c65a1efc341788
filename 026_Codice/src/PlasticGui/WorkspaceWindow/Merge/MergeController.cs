/*
 * Drives one workspace merge for the merge view. It turns the chosen object and ancestor into a
 * merge source and computes the merge result against in-memory local changes. It records directory
 * conflict resolutions per mount point, then applies the merge or a merge-to. CalculateMerge has
 * to run first: it fills mApplyLocalResult, mMergeSource, mMountPoint (through the out argument of
 * CalculateMergeSource), mMergeProgress and mApplyMerge, which the later steps read. Resolved
 * conflicts kept in mSolvedConflicts are passed back into each FindMerge call, so recalculating
 * keeps earlier choices, and CleanState drops them when the merge restarts or its object changes.
 */
using System;
using System.Collections.Generic;

using Codice;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Merge.IncomingChanges;
using Codice.Client.BaseCommands.Merge.MergeTo;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Merge;
using GluonGui;

namespace PlasticGui.WorkspaceWindow.Merge
{
    /// <summary>
    /// Holds all mutable merge state in one instance, so its public methods share fields and depend
    /// on the order the view calls them in: calculate, resolve and recalculate, then process or
    /// apply.
    /// </summary>
    public class MergeController :
        MergeViewLogic.IMergeController
    {
        public MergeSource MergeSource { get { return mMergeSource; } }
        public MergeResult MergeResult { get { return mMergeResult; } }
        public ExplainMergeData ExplainMergeData { get { return mExplainMergeData; } }
        public MergeSolvedFileConflicts SolvedFileConflicts { get { return mSolvedFileConflicts; } }
        /// <summary>
        /// Last action chosen for each directory conflict, keyed by the conflict object.
        /// ResolveDirectoryConflict overwrites it, a failed resolution removes it, and CleanState
        /// empties it.
        /// </summary>
        public Dictionary<DirectoryConflict, DirectoryConflictResolveActions> ConflictsResolution
        {
            get { return mConflictsResolution; }
        }

        /// <summary>
        /// For interval merges the two changesets are put in time order, so that mMergeObjectInfo
        /// ends up as the later one and mAncestorChangesetInfo as the earlier one. Both objects are
        /// then read as ChangesetInfo.
        /// </summary>
        public MergeController(
            WorkspaceInfo wkInfo,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            bool isIncomingMerge,
            IProgressNotifier notifier,
            IToolLauncher xMergeLauncher)
        {
            mWkInfo = wkInfo;
            mMergeObjectInfo = objectInfo;
            mAncestorChangesetInfo = ancestorChangesetInfo;
            mMergeType = mergeType;
            mProgressNotifier = notifier;
            mXMergeLauncher = xMergeLauncher;
            mbIsIncomingMerge = isIncomingMerge;

            // Non-interval merges keep the object and ancestor exactly as given.
            if (!MergeTypeClassifier.IsIntervalMerge(mMergeType))
                return;

            // Example: the ancestor is changeset 12 at 10:00 and the object is changeset 9 at
            // 09:00, so the pair is unsorted and swapped, and the object becomes 12 and the
            // ancestor 9.
            if (IsUnsortedIntervalMerge(
                mAncestorChangesetInfo as ChangesetInfo, mMergeObjectInfo as ChangesetInfo))
            {
                ChangesetInfo swapAux = mMergeObjectInfo as ChangesetInfo;
                mMergeObjectInfo = mAncestorChangesetInfo;
                mAncestorChangesetInfo = swapAux;
            }
        }

        /// <summary>
        /// Returns false for incoming merges and for merge-to. Otherwise it computes the merge
        /// source and asks for the check only when no merge with the same source, ancestor and type
        /// is already in progress in the workspace.
        /// </summary>
        public bool IsPendingChangesInWorkspaceCheckNeeded()
        {
            //do not check
            if (IsIncomingMerge(mMergeType))
                return false;

            //do not check, already computed
            if (IsMergeTo())
                return false;
            
            // Side effect: this also overwrites mMergeSource and, through the out argument,
            // mMountPoint. It passes false because the merge is not being started here.
            mMergeSource = CalculateMergeSource(false);

            return !MergeInProgress.IsInProgress(mWkInfo,
                Plastic.API,
                mMergeSource.srcCsetId,
                mMergeSource.ancestorCsetId,
                MergeTypeTranslator.GetMergeType(mMergeSource));
        }

        /// <summary>
        /// Uses the same visibility switches the GUI configuration holds for the commit view
        /// (changed, deleted, manually moved, hidden changed items), so "pending" means what that
        /// view would show.
        /// </summary>
        public bool HasPendingChangesInWorkspace()
        {
            PlasticGuiConfigData config = PlasticGuiConfig.Get().Configuration;

            return VisiblePendingChangesChecker.HasPendingChanges(
                mWkInfo,
                config.CommitShowChanged,
                config.CommitShowDeleted,
                config.CommitCalculateManuallyMoved,
                config.ShowHiddenChangedItems);
        }
        

        /// <summary>
        /// A different merge object invalidates every recorded resolution, so the state is cleaned.
        /// When no object has been set yet, the new one is always taken.
        /// </summary>
        public void UpdateMergeObjectInfoIfNeeded(ObjectInfo objectInfo)
        {
            if (mMergeObjectInfo != null && mMergeObjectInfo.Equals(objectInfo))
                return;

            mMergeObjectInfo = objectInfo;

            CleanState();
        }

        /// <summary>
        /// When starting, this resets the state and prepares the cloaked rules for incoming merges.
        /// Each call then applies local changes in memory, recomputes the source and mount point,
        /// builds the progress store and ApplyMerge for the merge kind, and finally computes the
        /// result.
        /// </summary>
        public void CalculateMerge(
            bool bIsStartingMerge,
            bool bIsCalculatingFromAutoRefresh,
            INewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            if (bIsStartingMerge)
            {
                CleanState();

                mProgressNotifier.SetProgressElement(new ProgressEventArgs(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ApplyingLocalChanges)));

                // mCloakedRulesLoader is only created here, and mbIsIncomingMerge is fixed at
                // construction, so for other merges the loader passed to FindMerge stays null.
                if (mbIsIncomingMerge)
                {
                    CheckCloakedChanges.Check(mWkInfo);
                    mCloakedRulesLoader = new CloakedRulesLoader(
                        Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                        mWkInfo.ClientPath,
                        true);
                }

                // The updater is stamped with the current time only for a user-started
                // calculation; one triggered by auto refresh leaves it alone.
                if (newIncomingChangesUpdater != null && !bIsCalculatingFromAutoRefresh)
                    newIncomingChangesUpdater.Update(System.DateTime.Now);
            }

            mProgressNotifier.SetProgressElement(new ProgressEventArgs(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingFindMerge)));

            var resultForFindMerge = ApplyLocalChanges.ApplyInMemoryForFindMerge(
                mWkInfo, mMergeType);

            // Kept for later steps: its ChangedTree feeds every recalculation, and its
            // AppliedChanges are matched against the result when ProcessMerges applies the merge.
            mApplyLocalResult = resultForFindMerge;

            mMergeSource = CalculateMergeSource(bIsStartingMerge);

            // The progress store and ApplyMerge both depend on the source just computed, because a
            // negative source changeset id selects the shelve variants.
            mMergeProgress = BuildMergeProgress(mWkInfo, mMergeSource, mbIsIncomingMerge);

            mApplyMerge = BuildApplyMerge(mWkInfo, mMergeSource, mMergeProgress, mProgressNotifier, mbIsIncomingMerge);

            CalculateMergeWithMergeSourceCalculated();
        }

        /// <summary>
        /// Can run on its own once mMergeSource, mMountPoint, mMergeProgress and mApplyLocalResult
        /// are set, for example through the testing setters. mMergeResult becomes null when
        /// FindMerge rejects the status.
        /// </summary>
        public void CalculateMergeWithMergeSourceCalculated()
        {
            mMergeResult = FindMerge(mWkInfo,
                mMergeSource,
                mMountPoint.Mount,
                mApplyLocalResult.ChangedTree,
                mMergeProgress,
                GetSolvedConflictsForMount(mMountPoint.Id),
                GetFindMerge(),
                mCloakedRulesLoader,
                mbIsIncomingMerge);

            // Xlink conflicts the calculation already resolved are stored as solved, so the next
            // FindMerge receives them in the solved list.
            IncludeAutomaticResolvedWritableXlinkConflicts(mMergeResult, mMountPoint.Id);

            mExplainMergeData = ExplainMergeDataBuilder.BuildExplainMergeData(
                mMergeSource, mMergeResult);
        }

        /// <summary>
        /// When a writable xlink conflict is given, only that conflict's nested result is refreshed
        /// under its own mount point and the main result is left as it is. Otherwise the whole main
        /// result is recomputed.
        /// </summary>
        public void RecalculateMerge(ClientWritableXlinkConflict wConflict, MountPoint wMountPoint)
        {
            if (wConflict != null)
            {
                UpdateXlinkMergeResult(wConflict, wMountPoint, mApplyLocalResult.ChangedTree);
                return;
            }

            UpdateMainMergeResult(mApplyLocalResult.ChangedTree);
        }

        public bool IsMergeTo()
        {
            return MergeTypeClassifier.IsMergeTo(mMergeType);
        }

        /// <summary>
        /// True only for a cherry-pick whose object is a ChangesetInfo with a negative id; any
        /// other merge type or object kind is false.
        /// </summary>
        public bool IsShelvesetMerge()
        {
            if (mMergeType != EnumMergeType.ChangesetCherryPick)
                return false;

            if (!(mMergeObjectInfo is ChangesetInfo))
                return false;

            //negative changesets are pseudo changesets that represent shelvesets
            return ((ChangesetInfo)mMergeObjectInfo).ChangesetId < 0;
        }

        /// <summary>
        /// Narrows the current result's conflicts to the checked paths. mMergeResult must be
        /// non-null here.
        /// </summary>
        public void FilterShelvesetToApply(List<string> checkedPaths)
        {
            FilterShelveToApply.Filter(mMountPoint, mMergeResult.ResultConflicts, checkedPaths);
        }

        /// <summary>
        /// Filters the result to the selected paths and applies it. On success it reads the real
        /// workspace change tree; on failure it rebuilds the in-memory state, drops the result and
        /// rethrows. Either way the finally block prunes the stored resolutions and recalculates
        /// the main result with whichever tree was obtained.
        /// </summary>
        public void ProcessMerges(
            List<string> selectedPaths,
            MergeContributorType contributorType)
        {
            // Set before applying and not reset on failure, so GetTextForStatus reports the merge
            // as processed for non-incoming merges even when the apply throws.
            mbMergeAlreadyProcessed = true;

            MergeResult filteredMergeResult = MergeResultFilter.FilterChangedOnSourceAndDestination(
                mMergeResult, mMountPoint, selectedPaths, true);

            // Stays null if the recovery call in the catch block throws too. The finally block
            // then recalculates with a null tree.
            TreeChangedNode changesTree = null;

            try
            {
                ProcessMerges(mWkInfo,
                    mApplyMerge,
                    mMergeSource,
                    filteredMergeResult,
                    mMergeResult,
                    mMountPoint,
                    mSolvedFileConflicts,
                    mXMergeLauncher,
                    GetSolvedConflictsForMount(mMountPoint.Id),
                    BuildMergeResolutionOptions(contributorType),
                    mApplyLocalResult,
                    mbIsIncomingMerge);

                // After a successful apply, the workspace's actual change tree replaces the
                // in-memory one for the recalculation in the finally block.
                changesTree = CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(mWkInfo);
            }
            catch
            {
                // Local changes are re-applied in memory because the failed apply may have left
                // the workspace in a different state than the earlier snapshot.
                mApplyLocalResult = ApplyLocalChanges.ApplyInMemoryForFindMerge(
                    mWkInfo, mMergeType);

                changesTree = mApplyLocalResult.ChangedTree;

                // Recomputing the source also refreshes mMountPoint through its out argument.
                mMergeSource = CalculateMergeSource(false);
                // With the result set to null, UpdateMainMergeResult skips copying solved
                // conflicts into PreviousSolvedConflicts.
                mMergeResult = null;
                throw;
            }
            finally
            {
                // Every mount point's list keeps only resolutions that have a destination
                // resolution and writable xlink conflicts; all other recorded resolutions are
                // dropped.
                CleanAllAppliedResolvedConflicts(mSolvedConflicts.Values);

                UpdateMainMergeResult(changesTree);
            }
        }

        /// <summary>
        /// Ignores a conflict that is not unsolved in the current result, or in the nested result
        /// of a resolved xlink. Otherwise it tracks the event, applies the action to the conflict
        /// object, records it, and recalculates only when the resolution changes the merge result.
        /// Any failure undoes the record and rethrows.
        /// </summary>
        public void ResolveDirectoryConflict(DirectoryConflictResolutionData data)
        {
            try
            {
                if (!IsValidConflictToResolve(data.Conflict, mMergeResult))
                    return;

                TrackMergeEvent.DirectoryConflict(
                    data.MountPoint.RepSpec,
                    data.Conflict);

                // Throws for an action the conflict type does not support. The catch below then
                // marks the conflict unsolved again.
                DoResolveConflict(data.Conflict, data.Action, data.NewName);

                StoreResolvedConflict(data.MountPoint.Id, data.Conflict);

                mConflictsResolution[data.Conflict] = data.Action;

                if (!data.Conflict.ResolutionChangesMergeResult())
                    return;

                RecalculateMerge(data.Xlink, data.MountPoint);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error recalculating merge: {0}", ex.Message);

                // Undoes everything done so far for this conflict, including the stored action,
                // before the exception reaches the caller.
                RemoveConflictResolution(data.MountPoint.Id, data.Conflict);

                throw;
            }
        }

        /// <summary>
        /// Returns true when every merge-to file conflict in the considered result was solved. A
        /// null or empty selection means the whole result is considered.
        /// </summary>
        public bool SolveMergeToFileConflicts(
            List<string> selectedPaths,
            MergeContributorType contributorType)
        {
            MergeResult filteredMergeResult = 
                selectedPaths != null && selectedPaths.Count > 0 ?
                    MergeResultFilter.FilterChangedOnSourceAndDestination(
                        mMergeResult, mMountPoint, selectedPaths, true) :
                    mMergeResult;

            bool bHasConflicts = !MergeToFileConflictResolver.TrySolveMergeToFileConflicts(
                                   mMergeSource,
                                   filteredMergeResult,
                                   BuildMergeResolutionOptions(contributorType),
                                   mSolvedFileConflicts,
                                   mXMergeLauncher,
                                   new MergeToFileTypeChecker(mWkInfo, true),
                                   mProgressNotifier);

            // The result is recomputed, with a null changed tree, when only part of it was
            // considered or conflicts remain. A full selection-free run that solves everything
            // leaves mMergeResult untouched.
            if ((selectedPaths != null && selectedPaths.Count > 0) || bHasConflicts)
                UpdateMainMergeResult(null);

            return !bHasConflicts;
        }

        /// <summary>
        /// For regular merges, a missing result or a missing conflicts collection counts as
        /// finished. A merge-to is unfinished until ProcessMerges has run, and after that it
        /// depends on whether all its file conflicts are resolved.
        /// </summary>
        public bool HasMergeFinished()
        {
            if (!IsMergeTo())
                return mMergeResult == null || mMergeResult.ResultConflicts == null;

            if (!mbMergeAlreadyProcessed)
                return false;

            return MergeToFileConflictChecker.AreMergeToFileConflictsResolved(
                mMergeResult, mMountPoint.Id, mSolvedFileConflicts);
        }

        /// <summary>
        /// Sends the source, result, this mount's solved directory conflicts and the solved file
        /// conflicts in one call.
        /// </summary>
        public ClientMergeToResult ApplyMergeTo(string mergeComment)
        {
            return MergeToApplier.ApplyMergeTo(
                mMergeSource,
                mMergeResult,
                GetSolvedConflictsForMount(mMountPoint.Id),
                mergeComment,
                mSolvedFileConflicts,
                CmConnection.Get().GetOperationsHandler());
        }

        public void DeleteMergeToFileConflictsLocalData()
        {
            MergeToFileConflictCleaner.DeleteMergeToFileConflictsLocalData(mSolvedFileConflicts);
        }

        /// <summary>
        /// A regular merge uses the mount point computed with the merge source. A merge-to builds a
        /// not-loaded root mount from the source's repository info.
        /// </summary>
        public MountPointWithPath GetRootMountPoint()
        {
            if (!IsMergeTo())
                return mMountPoint;

            return MountPointWithPath.BuildNotLoadedRootMountPoint(mMergeSource.repInfo);
        }

        /// <summary>
        /// Example: a result with status MergeNotNeededAlreadyConnected survives FindMerge but
        /// still makes this false. A merge-to with conflicts is also blocked when server-side merge
        /// is disabled.
        /// </summary>
        public bool CanMerge()
        {
            if (mMergeResult == null)
                return false;

            if (IsMergeToWithConflictsRestriction(IsMergeTo()) &&
                HaveMergeConflicts(mMergeResult))
                return false;

            return mMergeResult.ResultStatus == MergeResultStatus.AncestorCalculated;
        }

        /// <summary>
        /// mApplyMerge is only built by CalculateMerge or the testing setter.
        /// </summary>
        public UpdateProgress GetProgress()
        {
            return mApplyMerge.GetProgress();
        }

        /// <summary>
        /// Resolves the object and ancestor into specs of the workspace's root repository, and the
        /// out argument sets mMountPoint. Dialog parameters, when present, override the ancestor
        /// spec and supply the ignore-tracking and manual-strategy flags; without them the ancestor
        /// spec is cast with as ChangesetSpec and both flags are false.
        /// </summary>
        public MergeSource CalculateMergeSource(bool bIsStartingMerge)
        {
            RepositoryInfo repInfo = Plastic.API.GetRootRepositoryInfo(mWkInfo.ClientPath);

            ObjectSpec mergeSrcSpec = GetObjectSpec(repInfo, mMergeObjectInfo);
            ObjectSpec ancestorSpec = GetObjectSpec(repInfo, mAncestorChangesetInfo);

            BranchSpec mergeToDestinationSpec = null;

            // In a merge-to, the ancestor object info also names the destination branch, so it is
            // resolved a second time into a branch spec.
            if (MergeTypeClassifier.IsMergeTo(mMergeType))
            {
                SpecGenerator specGenerator = new SpecGenerator(repInfo);
                String mergeToDestinationSpecString = specGenerator.GetSpecFromObjectInfo(
                    mAncestorChangesetInfo, repInfo.Server, mWkInfo);
                mergeToDestinationSpec = MergeSpecResolver.GetDestinationSpec(mergeToDestinationSpecString, repInfo);
            }

            return MergeSourceBuilder.BuildMergeSource(
                repInfo,
                mWkInfo,
                mMergeDialogParameters != null && mMergeDialogParameters.AncestorSpec != null ? mMergeDialogParameters.AncestorSpec : ancestorSpec as ChangesetSpec,
                mergeSrcSpec,
                mergeToDestinationSpec,
                mMergeType,
                bIsStartingMerge,
                mMergeDialogParameters != null ? mMergeDialogParameters.Options.IgnoreMergeTracking : false,
                mMergeDialogParameters != null ? mMergeDialogParameters.Strategy == MergeStrategy.Manual : false,
                null,
                out mMountPoint);
        }

        /// <summary>
        /// Unlike HasMergeFinished, this checks file conflict resolution without requiring the
        /// merge to have been processed first.
        /// </summary>
        bool MergeViewLogic.IMergeController.HasMergeToFinished()
        {
            return MergeToFileConflictChecker.AreMergeToFileConflictsResolved(
                mMergeResult, mMountPoint.Id, mSolvedFileConflicts);
        }

        /// <summary>
        /// Walks resolved writable xlink conflicts recursively. Each one is stored under its parent
        /// mount id, and its nested result is walked under the xlink mount id built from the
        /// conflict and that parent id. Unresolved xlinks and everything below them are skipped.
        /// </summary>
        void IncludeAutomaticResolvedWritableXlinkConflicts(MergeResult mergeResult, MountPointId mountId)
        {
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return;

            foreach (ClientWritableXlinkConflict conflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                if (!conflict.IsResolved())
                    continue;

                StoreResolvedConflict(mountId, conflict);

                IncludeAutomaticResolvedWritableXlinkConflicts(
                    conflict.XlinkMergeResult,
                    XlinkMountPointBuilder.BuildXlinkMountPointId(conflict, mountId));
            }
        }

        /// <summary>
        /// Before recalculating, the current solved conflicts, including those nested in resolved
        /// xlinks, are copied into the merge source as PreviousSolvedConflicts. The new result is
        /// null if FindMerge rejects its status.
        /// </summary>
        void UpdateMainMergeResult(TreeChangedNode changeTree)
        {
            if (mMergeResult != null && mMergeResult.ResultConflicts != null)
            {
                mMergeSource.PreviousSolvedConflicts =
                    FillSolvedConflicts(mMergeResult, mMountPoint.Id);
            }

            mMergeResult = FindMerge(mWkInfo,
                mMergeSource,
                mMountPoint.Mount,
                changeTree,
                mMergeProgress,
                GetSolvedConflictsForMount(mMountPoint.Id),
                GetFindMerge(),
                mCloakedRulesLoader,
                mbIsIncomingMerge);
        }

        /// <summary>
        /// Refreshes the nested resolved conflicts first, so the resolver updates the xlink
        /// conflict in place with the current choices; mMergeResult itself is not recomputed.
        /// </summary>
        void UpdateXlinkMergeResult(
            ClientWritableXlinkConflict wConflict,
            MountPoint mountPoint,
            TreeChangedNode changedTree)
        {
            wConflict.ResolvedConflicts = FillSolvedConflicts(
                wConflict.XlinkMergeResult, mountPoint.Id);

            WritableXlinkConflictResolver.UpdateResolvedConflict(mWkInfo,
                wConflict,
                mountPoint,
                changedTree,
                mMergeProgress,
                CmConnection.Get().GetOperationsHandler(),
                CmConnection.Get().GetWorkspaceTreeHandler());
        }

        /// <summary>
        /// Depth first, this assigns ResolvedConflicts on every resolved xlink conflict from its
        /// own mount's list, then returns the list for mountId. A mount with nothing stored yields
        /// a fresh empty array.
        /// </summary>
        MergeConflictArray FillSolvedConflicts(MergeResult mergeResult, MountPointId mountId)
        {
            if (mergeResult != null && mergeResult.ResultConflicts != null)
            {
                foreach (ClientWritableXlinkConflict wConflict in
                         mergeResult.ResultConflicts.WritableXlinkConflicts)
                {
                    if (!wConflict.IsResolved())
                        continue;

                    wConflict.ResolvedConflicts = FillSolvedConflicts(
                        wConflict.XlinkMergeResult,
                        XlinkMountPointBuilder.BuildXlinkMountPointId(wConflict, mountId));
                }
            }

            return GetSolvedConflictsForMount(mountId);
        }

        /// <summary>
        /// A null conflict is ignored. Otherwise the conflict is marked unsolved and removed from
        /// both the per-mount list and the action map.
        /// </summary>
        void RemoveConflictResolution(
            MountPointId mountId,
            DirectoryConflict conflict)
        {
            if (conflict == null)
                return;

            conflict.SetAsUnsolved();

            RemoveResolvedConflict(mountId, conflict);

            mConflictsResolution.Remove(conflict);
        }

        /// <summary>
        /// The file conflicts object is replaced rather than emptied, so an instance obtained
        /// earlier through SolvedFileConflicts keeps its old contents.
        /// </summary>
        void CleanState()
        {
            mbMergeAlreadyProcessed = false;
            mSolvedConflicts.Clear();
            mSolvedFileConflicts = new MergeSolvedFileConflicts();

            mConflictsResolution.Clear();
        }

        /// <summary>
        /// A missing mount returns a new array that is not stored, so anything added to it is lost;
        /// StoreResolvedConflict creates the stored list.
        /// </summary>
        public MergeConflictArray GetSolvedConflictsForMount(MountPointId mountId)
        {
            MergeConflictArray solvedConflicts;

            if (mSolvedConflicts.TryGetValue(mountId, out solvedConflicts))
                return solvedConflicts;

            return new MergeConflictArray();
        }

        public int GetPendingDirectoryConflicts()
        {
            return PendingDirectoryConflictCount.Get(mMergeResult);
        }

        public int GetSolvedDirectoryConflicts()
        {
            return SolvedDirectoryConflictCount.Get(mMergeResult);
        }

        /// <summary>
        /// Does nothing without an ApplyMerge. Local changes that the unfiltered result touches are
        /// written to the workspace first. After that, incoming merges go through
        /// ProcessIncomingChanges and all others through ProcessMerges.
        /// </summary>
        static void ProcessMerges(
            WorkspaceInfo wkInfo,
            ApplyMerge applyMerge,
            MergeSource mergeSource,
            MergeResult filteredMergeResult,
            MergeResult mergeResult,
            MountPointWithPath mount,
            MergeSolvedFileConflicts solvedFiles,
            IToolLauncher xMergeLauncher,
            MergeConflictArray solvedConflicts,
            MergeResolutionOptions options,
            ApplyWorkspaceLocalChanges.ResultForFindMerge applyChangesResult,
            bool isIncomingMerge)
        {
            if (applyMerge == null)
                return;

            if (applyChangesResult != null)
            {
                // Matched against the full result rather than the filtered one, so local changes
                // involved in unselected paths are applied as well.
                List<ChangeInfo> locallyCorrespondentChanges =
                    CalculateLocalChangesInvolvedInMerge.Calculate(
                        applyChangesResult.AppliedChanges,
                        mergeResult);

                ApplyWorkspaceLocalChanges.ApplyForProcessMerge(
                    wkInfo,
                    locallyCorrespondentChanges,
                    ApplyLocalChanges.GetMovedMatchingOptionsFromGuiConfig(
                    PlasticFlavor.Plastic));
            }

            if (isIncomingMerge)
            {
                applyMerge.ProcessIncomingChanges(mergeSource,
                    filteredMergeResult, mergeResult, mount,
                    solvedFiles, xMergeLauncher,
                    solvedConflicts, options);
                return;
            }

            applyMerge.ProcessMerges(mergeSource,
                filteredMergeResult, mergeResult, mount,
                solvedFiles, xMergeLauncher,
                solvedConflicts, options);
        }

        /// <summary>
        /// Creates the per-mount list on first use. There is no duplicate check, so storing the
        /// same conflict twice adds it twice.
        /// </summary>
        public void StoreResolvedConflict(MountPointId mountId, DirectoryConflict conflict)
        {
            MergeConflictArray solvedConflicts;
            if (!mSolvedConflicts.TryGetValue(mountId, out solvedConflicts))
            {
                solvedConflicts = new MergeConflictArray();
                mSolvedConflicts.Add(mountId, solvedConflicts);
            }

            solvedConflicts.Add(conflict);
        }

        /// <summary>
        /// A mount with no stored list is a no-op.
        /// </summary>
        public void RemoveResolvedConflict(MountPointId mountId, DirectoryConflict conflict)
        {
            MergeConflictArray solvedConflicts;
            if (!mSolvedConflicts.TryGetValue(mountId, out solvedConflicts))
                return;

            solvedConflicts.Remove(conflict);
        }

        /// <summary>
        /// A processed non-incoming merge always reports the already-processed text, whatever the
        /// current result says.
        /// </summary>
        public string GetTextForStatus()
        {
            if (mbMergeAlreadyProcessed && !mbIsIncomingMerge)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeAlreadyProcessed);
            }

            return MergeViewTexts.GetTextForStatus(mMergeResult, mbIsIncomingMerge);
        }

        /// <summary>
        /// A new SpecGenerator is created per call for the given repository, and the spec is
        /// resolved against that repository.
        /// </summary>
        ObjectSpec GetObjectSpec(RepositoryInfo repInfo, ObjectInfo objectInfo)
        {
            SpecGenerator specGenerator = new SpecGenerator(repInfo);

            string objectSpec = specGenerator.GetSpecFromObjectInfo(
                objectInfo, repInfo.Server, mWkInfo);

            return MergeSpecResolver.ResolveMergeSourceSpec(objectSpec, repInfo);
        }

        /// <summary>
        /// Delegates to the given IFindMerge and discards any result whose status is not one of the
        /// three accepted ones, returning null instead.
        /// </summary>
        static MergeResult FindMerge(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            IFindMerge findMerge,
            ICloakedRulesLoader cloakedRulesLoader,
            bool isIncomingMerge)
        {
            MergeResult result = findMerge.FindWithSolvedConflicts(wkInfo,
                mergeSource,
                mount,
                changedTree,
                storeMergeProgress,
                solvedConflicts,
                isIncomingMerge,
                CmConnection.Get().GetOperationsHandler(),
                CmConnection.Get().GetWorkspaceTreeHandler(),
                cloakedRulesLoader);

            return !IsValidMergeResult(result) ? null : result;
        }

        /// <summary>
        /// Already-connected and already-subtracted merges count as valid results even though there
        /// is nothing to merge; only AncestorCalculated allows CanMerge.
        /// </summary>
        static bool IsValidMergeResult(MergeResult result)
        {
            return result.ResultStatus == MergeResultStatus.AncestorCalculated
                   || result.ResultStatus == MergeResultStatus.MergeNotNeededAlreadyConnected
                   || result.ResultStatus == MergeResultStatus.AlreadySubtracted;
        }

        /// <summary>
        /// True when the first changeset is later than the second. Equal timestamps are decided by
        /// id: ids 15 and 14 give true, and ids 14 and 15 give false.
        /// </summary>
        bool IsUnsortedIntervalMerge(
            ChangesetInfo changesetInfo1,
            ChangesetInfo changesetInfo2)
        {
            int iDateTimeCompare = changesetInfo1.UtcTimeStamp.CompareTo(
                changesetInfo2.UtcTimeStamp);

            // the older one is the last one
            if (iDateTimeCompare > 0)
                return true;

            return iDateTimeCompare == 0 ?
                changesetInfo1.ChangesetId > changesetInfo2.ChangesetId :
                false;
        }

        /// <summary>
        /// Shelves appear as negative changeset ids.
        /// </summary>
        static bool IsShelve(MergeSource mergeSource)
        {
            return mergeSource.srcCsetId < 0;
        }

        /// <summary>
        /// A conflict is resolvable when it equals one of the result's unsolved directory
        /// conflicts. The search also continues into the nested results of resolved xlink conflicts
        /// only. A null result or conflicts collection yields false.
        /// </summary>
        public static bool IsValidConflictToResolve(DirectoryConflict conflict, MergeResult merges)
        {
            if (merges == null || merges.ResultConflicts == null)
                return false;

            foreach (DirectoryConflict dirC in merges.ResultConflicts.GetUnsolvedDirectoryConflicts())
            {
                if (dirC == null)
                    continue;

                if (dirC.Equals(conflict))
                    return true;
            }

            foreach (ClientWritableXlinkConflict xlinkConflict in merges.ResultConflicts.WritableXlinkConflicts)
            {
                if (!xlinkConflict.IsResolved())
                    continue;

                if (IsValidConflictToResolve(conflict, xlinkConflict.XlinkMergeResult))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Any other action value falls through and leaves the conflict unchanged.
        /// </summary>
        public void DoResolveConflict(
            DirectoryConflict conflict,
            DirectoryConflictResolveActions resolveAction,
            string newName)
        {
            switch (resolveAction)
            {
                case DirectoryConflictResolveActions.KeepSource:
                    KeepSource(conflict);
                    break;
                case DirectoryConflictResolveActions.KeepDestination:
                    KeepDestination(conflict);
                    break;
                case DirectoryConflictResolveActions.Rename:
                    RenameDestination(conflict, newName);
                    break;
            }
        }

        /// <summary>
        /// Throws a localized error when the conflict type does not support keeping a side.
        /// </summary>
        void KeepSource(DirectoryConflict conflict)
        {
            if (!(conflict is IKeepSrcDstResolution))
            {
                throw new Exception(PlasticLocalization.GetString(
                    PlasticLocalization.Name.KeepSrcNotSupported));
            }

            IKeepSrcDstResolution keepSrcDstConf = (IKeepSrcDstResolution)conflict;

            keepSrcDstConf.KeepSource();
        }

        /// <summary>
        /// Same support check as KeepSource, with its own localized message.
        /// </summary>
        void KeepDestination(DirectoryConflict conflict)
        {
            if (!(conflict is IKeepSrcDstResolution))
            {
                throw new Exception(PlasticLocalization.GetString(
                    PlasticLocalization.Name.KeepDstNotSupported));
            }

            IKeepSrcDstResolution keepSrcDstConf = conflict as IKeepSrcDstResolution;

            keepSrcDstConf.KeepDestination();
        }

        /// <summary>
        /// The new name is passed through unchecked; rejecting it is left to the conflict's
        /// RenameDestination.
        /// </summary>
        void RenameDestination(DirectoryConflict conflict, string newName)
        {
            if (!(conflict is IRenameResolution))
            {
                throw new Exception(PlasticLocalization.GetString(
                    PlasticLocalization.Name.RenameNotSupported));
            }

            IRenameResolution renameConflict = conflict as IRenameResolution;

            renameConflict.RenameDestination(newName);
        }

        /// <summary>
        /// Without dialog parameters the resolution type is Forced. Comparison method and encodings
        /// always come from the GUI configuration, and the two trailing flags are always false.
        /// </summary>
        MergeResolutionOptions BuildMergeResolutionOptions(MergeContributorType contributorType)
        {
            return new MergeResolutionOptions(
                mMergeDialogParameters != null ? mMergeDialogParameters.Options.ResolutionType.ToString() : MergeResolutionType.Forced.ToString(),
                contributorType,
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                PlasticGuiConfig.Get().Configuration.Encoding,
                PlasticGuiConfig.Get().Configuration.ResultEncoding,
                false,
                false);
        }

        static bool IsIncomingMerge(EnumMergeType enumMergeType)
        {
            return enumMergeType == EnumMergeType.IncomingMerge;
        }

        /// <summary>
        /// Conflicts only block a merge-to when server-side merge is disabled in the client
        /// configuration.
        /// </summary>
        static bool IsMergeToWithConflictsRestriction(bool isMergeTo)
        {
            return isMergeTo && !ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled();
        }

        /// <summary>
        /// A missing result or conflicts collection counts as having no conflicts.
        /// </summary>
        static bool HaveMergeConflicts(MergeResult mergeResult)
        {
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return false;

            return mergeResult.ResultConflicts.HasConflicts();
        }

        /// <summary>
        /// The testing setters inject state that CalculateMerge would otherwise build, so later
        /// steps can run without it.
        /// </summary>
        public void SetApplyMergeForTesting(ApplyMerge applyMerge)
        {
            mApplyMerge = applyMerge;
        }

        /// <summary>
        /// Only this setter assigns mFindMerge; otherwise GetFindMerge supplies the default
        /// implementation.
        /// </summary>
        public void SetFindMergeForTesting(IFindMerge findMerge)
        {
            mFindMerge = findMerge;
        }

        public void SetMergeSourceForTesting(MergeSource mergeSource)
        {
            mMergeSource = mergeSource;
        }

        public void SetMountPointForTesting(MountPointWithPath mountPoint)
        {
            mMountPoint = mountPoint;
        }

        public void SetMergeResultForTesting(MergeResult mergeResult)
        {
            mMergeResult = mergeResult;
        }

        public void SetExplainMergeDataForTesting(ExplainMergeData explainMergeData)
        {
            mExplainMergeData = explainMergeData;
        }

        /// <summary>
        /// Public forwarder to the explicit interface implementation, which stores the parameters
        /// read by CalculateMergeSource and BuildMergeResolutionOptions.
        /// </summary>
        public void SetMergeDialogParameters(MergeDialogParameters mergeDialogParameters)
        {
            ((MergeViewLogic.IMergeController)this).SetMergeDialogParameters(mergeDialogParameters);
        }

        void MergeViewLogic.IMergeController.SetMergeDialogParameters(MergeDialogParameters mergeDialogParameters)
        {
            mMergeDialogParameters = mergeDialogParameters;
        }

        /// <summary>
        /// Without an injected finder, a new Find is created for each call.
        /// </summary>
        IFindMerge GetFindMerge()
        {
            if (mFindMerge != null)
                return mFindMerge;

            return new Find();
        }

        /// <summary>
        /// The shelve check comes first, so a shelve source gets shelve progress even in an
        /// incoming merge.
        /// </summary>
        static StoreMergeProgress BuildMergeProgress(
            WorkspaceInfo wkInfo,
            MergeSource source,
            bool bIsIncomingMerge)
        {
            if (IsShelve(source))
                return BuildMerge.ProgressForShelve(wkInfo);

            if (bIsIncomingMerge)
                return BuildMerge.ProgressForIncomingChanges(wkInfo);

            return BuildMerge.ProgressForMerge(wkInfo);
        }

        /// <summary>
        /// Uses the same precedence as BuildMergeProgress (shelve, then incoming, then regular), so
        /// both objects match the same merge kind.
        /// </summary>
        static ApplyMerge BuildApplyMerge(
            WorkspaceInfo wkInfo,
            MergeSource source,
            StoreMergeProgress mergeProgress,
            IProgressNotifier progressNotifier,
            bool bIsIncomingMerge)
        {
            if (IsShelve(source))
            {
                return BuildMerge.ApplyMergeForShelveWithMergeProgressAndProgressNotifier(
                    wkInfo, mergeProgress, progressNotifier);
            }

            if (bIsIncomingMerge)
            {
                return BuildMerge.ApplyMergeForIncomingChangesWithMergeProgressAndProgressNotifier(
                    wkInfo, mergeProgress, progressNotifier);
            }

            return BuildMerge.ApplyMergeForRegularMergeWithMergeProgressAndProgressNotifier(
                wkInfo, mergeProgress, progressNotifier);
        }

        /// <summary>
        /// Prunes each mount's list in place; the dictionary keys stay, even when a list ends up
        /// empty.
        /// </summary>
        static void CleanAllAppliedResolvedConflicts(
            Dictionary<MountPointId, MergeConflictArray>.ValueCollection solvedConflictsByMountPoint)
        {
            foreach (MergeConflictArray solvedConflict in solvedConflictsByMountPoint)
                CleanAppliedResolvedConflicts(solvedConflict);
        }

        static void CleanAppliedResolvedConflicts(MergeConflictArray solvedConflicts)
        {
            // Iterates backwards so RemoveAt does not shift unvisited entries. With three entries,
            // removing index 2 and then 1 leaves index 0 untouched.
            for (int i = solvedConflicts.Count - 1; i >= 0; i--)
            {
                // Every stored entry is cast to DirectoryConflict, since only that type is ever
                // stored.
                DirectoryConflict solvedConflict = (DirectoryConflict)solvedConflicts[i];

                if (solvedConflict.HasDestinationResolution())
                    continue;

                if (solvedConflict is ClientWritableXlinkConflict)
                    continue;

                solvedConflicts.RemoveAt(i);
            }
        }

        /// <summary>
        /// Set only through SetMergeDialogParameters; null means defaults are used when building
        /// the source and the resolution options.
        /// </summary>
        MergeDialogParameters mMergeDialogParameters;
        MergeSource mMergeSource;
        CloakedRulesLoader mCloakedRulesLoader;
        /// <summary>
        /// Written only through the out argument of CalculateMergeSource or by the testing setter.
        /// </summary>
        MountPointWithPath mMountPoint;
        StoreMergeProgress mMergeProgress;
        ApplyMerge mApplyMerge;
        IFindMerge mFindMerge;
        /// <summary>
        /// Null when FindMerge rejected the status or ProcessMerges failed.
        /// </summary>
        MergeResult mMergeResult;
        ExplainMergeData mExplainMergeData;
        /// <summary>
        /// Not readonly because the constructor and UpdateMergeObjectInfoIfNeeded replace it.
        /// </summary>
        ObjectInfo mMergeObjectInfo;

        bool mbMergeAlreadyProcessed = false;

        MergeSolvedFileConflicts mSolvedFileConflicts = new MergeSolvedFileConflicts();

        /// <summary>
        /// Starts as Empty until CalculateMerge, or the recovery path in ProcessMerges, replaces
        /// it.
        /// </summary>
        ApplyWorkspaceLocalChanges.ResultForFindMerge mApplyLocalResult =
            ApplyWorkspaceLocalChanges.ResultForFindMerge.Empty;

        /// <summary>
        /// Solved directory conflicts per mount point id, including mounts of nested xlinks. This
        /// is the list passed to FindMerge and to apply.
        /// </summary>
        readonly Dictionary<MountPointId, MergeConflictArray> mSolvedConflicts =
            new Dictionary<MountPointId, MergeConflictArray>();

        readonly Dictionary<DirectoryConflict, DirectoryConflictResolveActions> mConflictsResolution =
            new Dictionary<DirectoryConflict, DirectoryConflictResolveActions>();

        readonly IToolLauncher mXMergeLauncher;
        readonly IProgressNotifier mProgressNotifier;
        readonly bool mbIsIncomingMerge;
        readonly EnumMergeType mMergeType;
        /// <summary>
        /// Readonly, yet the constructor may still swap it with the merge object for interval
        /// merges.
        /// </summary>
        readonly ObjectInfo mAncestorChangesetInfo;
        readonly WorkspaceInfo mWkInfo;

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("MergeController");

        /// <summary>
        /// Default finder that forwards every argument unchanged to the library's FindMerge.
        /// </summary>
        class Find : IFindMerge
        {
            MergeResult IFindMerge.FindWithSolvedConflicts(
                WorkspaceInfo wkInfo,
                MergeSource mergeSource,
                MountPoint mount,
                TreeChangedNode changedTree,
                StoreMergeProgress storeMergeProgress,
                MergeConflictArray solvedConflicts,
                bool bIsIncomingMerge,
                IOperationsHandler opHandler,
                IWorkspaceTreeHandler treeHandler,
                ICloakedRulesLoader cloakedRulesLoader)
            {
                return Codice.Client.BaseCommands.Merge.FindMerge.FindWithSolvedConflicts(wkInfo,
                    mergeSource,
                    mount,
                    changedTree,
                    storeMergeProgress,
                    solvedConflicts,
                    bIsIncomingMerge,
                    opHandler,
                    treeHandler,
                    cloakedRulesLoader);
            }
        }

        /// <summary>
        /// The seam through which FindMerge runs, so SetFindMergeForTesting can replace the
        /// calculation.
        /// </summary>
        public interface IFindMerge
        {
            MergeResult FindWithSolvedConflicts(
                WorkspaceInfo wkInfo,
                MergeSource mergeSource,
                MountPoint mount,
                TreeChangedNode changedTree,
                StoreMergeProgress storeMergeProgress,
                MergeConflictArray solvedConflicts,
                bool bIsIncomingMerge,
                IOperationsHandler opHandler,
                IWorkspaceTreeHandler treeHandler,
                ICloakedRulesLoader cloakedRulesLoader);
        }
    }
}
