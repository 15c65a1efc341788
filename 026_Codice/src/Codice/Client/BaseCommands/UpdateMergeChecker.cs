/*
 * Decides whether a merge found during update can be applied automatically as an update-merge.
 * IsValidUpdateMerge runs a fixed chain of checks and returns false at the first reason to refuse.
 * First the merge must have exactly one ancestor equal to the loaded changeset and no discarded
 * warnings, and an empty result is then accepted at once. After that come cloaked rules,
 * conflicts, xlink adds or deletes, moved or affected transformer rules, edited writable xlinks
 * and locally changed files. The tree handler, cloaked filter and rule checkers are created lazily
 * and kept for the instance, so nested checks for writable xlinks reuse them, and the handler's
 * item finder is invalidated whatever the outcome.
 */
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Update.Transformers;
using Codice.Client.BaseCommands.Update.UpdateMerge;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class UpdateMergeChecker
    {
        public UpdateMergeChecker(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public bool IsValidUpdateMerge(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount)
        {
            // With incoming changes enabled, an update-merge is never valid.
            // UpdateCmdMergeController sends those merges to IncomingChangesCmd instead.
            if (ClientConfig.Get().GetClientConfigData().IsIncomingChangesEnabled())
                return false;

            try
            {
                if (mergeResult == null)
                {
                    mLog.Info("Not valid update-merge. The merge couldn't be resolved.");
                    return false;
                }

                // The merge source's destination changeset must be the only ancestor; see
                // IsUpdateMerge.
                if (!IsUpdateMerge(mergeResult.AncestorCsetIds, mergeSource.dstCsetId))
                {
                    mLog.Info("Not valid update-merge. It's not an update-merge scenario.");
                    return false;
                }

                // Runs before the empty-result shortcut below, so discarded warnings always refuse
                // the update-merge.
                if (HasStopperDiscardedWarnings(mount, mergeResult))
                {
                    mLog.Info("Not valid update-merge. There are deleted/moved discarded warnings.");
                    return false;
                }

                // From here on, an empty result is accepted without loading cloaked filters,
                // transformer rules or xlink data.
                if (IsEmptyMergeResult(mergeResult))
                {
                    mLog.Debug("Valid update-merge. The merge result is empty.");
                    return true;
                }

                if (AreCloakedRulesDefined())
                {
                    mLog.Info("Not valid update-merge. There are cloaked rules defined.");
                    return false;
                }

                if (HasStopperConflicts(mergeResult))
                {
                    mLog.Info("Not valid update-merge. There are merge conflicts.");
                    return false;
                }

                if (ContainsAddedOrDeleteXlinks(mergeResult))
                {
                    mLog.Info("Not valid update-merge. There are xlink changes (add/delete).");
                    return false;
                }

                if (GetMovedRuleChecker().IsSomeTransformerRuleMoved())
                {
                    mLog.Info("Not valid update-merge. There are transformer moved rules.");
                    return false;
                }

                if (HasTranformerRestrictions(mount, mergeResult))
                {
                    mLog.Info("Not valid update-merge. There are transformer rules restrictions.");
                    return false;
                }

                // The edited-xlink and per-xlink checks run only when writable xlink conflicts
                // exist.
                if (ContainsWritableXlinkConflicts(mergeResult))
                {
                    if (GetEditedXlinkChecker().IsSomeXlinkEdited())
                    {
                        mLog.Info("Not valid update-merge. There are writable xlinks edited.");
                        return false;
                    }

                    if (!IsValidUpdateMergeForXlinks(mergeSource, mergeResult, mount))
                    {
                        mLog.Info("Not valid update-merge. It's not valid for some mount point.");
                        return false;
                    }
                }

                // This is the last validation because it's the most expensive (searches locally)
                if (AreFilesModifiedOnSourceChangedLocally(mergeSource.repInfo, mergeResult, mount))
                {
                    mLog.Info("Not valid update-merge. There are file conflicts with the local changes.");
                    return false;
                }

                return true;
            }
            finally
            {
                // Invalidated only when some check created the handler. Nested calls for xlinks
                // share the same handler and also invalidate it in their own finally blocks.
                if (mWkTreeHandler != null)
                    mWkTreeHandler.InvalidateItemFinder(mWkInfo);
            }
        }

        bool HasStopperDiscardedWarnings(MountPointWithPath mount, MergeResult mergeResult)
        {
            // Any delete-delete, discarded delete, discarded move or discarded add warning stops
            // the update-merge outright. Discarded changed warnings are judged one by one by
            // DiscardedChangedWarningsUpdateChecker.
            if (mergeResult.ResultConflicts.DeleteDeleteWarnings.Count > 0)
                return true;

            if (mergeResult.ResultConflicts.DiscardedDeletesWarnings.Count > 0)
                return true;

            if (mergeResult.ResultConflicts.DiscardedMovesWarnings.Count > 0)
                return true;

            if (mergeResult.ResultConflicts.DiscardedAddsWarnings.Count > 0)
                return true;

            return DiscardedChangedWarningsUpdateChecker.ContainsStopperWarning(
                mWkInfo, mount, mergeResult.ResultConflicts.DiscardedChangedsWarnings, GetWorkspaceTreeHandler());
        }

        bool HasTranformerRestrictions(MountPointWithPath mount, MergeResult mergeResult)
        {
            // Any rule that the searcher reports as affected by the merge conflicts counts as a
            // restriction.
            AffectedRuleInfo info = GetAffectedRulesSearcher().SearchAffectedRule(mount, mergeResult.ResultConflicts);

            return info != null;
        }

        bool HasStopperConflicts(MergeResult mergeResult)
        {
            if (ContainsFileConflicts(mergeResult))
                return true;

            if (ContainsDirectoryConflicts(mergeResult))
                return true;

            if (ContainsReadOnlyXlinkChanges(mergeResult))
                return true;

            return false;
        }

        /// <summary>
        /// Only a merge with exactly one ancestor, equal to the loaded changeset, counts. Example:
        /// ancestors {42} with loaded changeset 42 gives true. {42} with 40, a null or empty array,
        /// or {40, 42} all give false.
        /// </summary>
        bool IsUpdateMerge(long[] ancestors, long loadedCsetId)
        {
            if (ancestors == null || ancestors.Length != 1)
                return false;

            return ancestors[0] == loadedCsetId;
        }


        bool IsValidUpdateMergeForXlinks(
            MergeSource mergeSource, MergeResult mergeResult, MountPointWithPath mount)
        {
            System.Collections.IList writableXlinkConflicts = mergeResult.ResultConflicts.WritableXlinkConflicts;

            MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                mWkInfo, mount, GetWorkspaceTreeHandler());

            // Every writable xlink conflict must be resolved, carry its own merge source, and pass
            // IsValidUpdateMerge recursively on the xlink's mount point. The first failure refuses
            // the whole update-merge.
            foreach (ClientWritableXlinkConflict conflict in writableXlinkConflicts)
            {
                if (!conflict.IsResolved())
                    return false;

                if (conflict.XlinkMergeSource == null)
                    return false;

                // The xlink's mount point is built from the conflict, the parent mount and the
                // path resolver, so the nested check works on the xlinked tree's paths.
                MountPointWithPath xlinkMountPoint =
                    XlinkMountPointBuilder.BuildXlinkMountPointWithClientPath(conflict, mount.Mount, pathResolver);

                if (!IsValidUpdateMerge(conflict.XlinkMergeSource, conflict.XlinkMergeResult, xlinkMountPoint))
                {
                    return false;
                }
            }

            return true;
        }

        bool AreFilesModifiedOnSourceChangedLocally(
            RepositoryInfo repInfo, MergeResult mergeResult, MountPointWithPath mount)
        {
            System.Collections.IList modifiedOnSource = mergeResult.ResultConflicts.FilesModifiedOnSource;

            if (modifiedOnSource.Count == 0)
                return false;

            IWorkspaceTreeHandler wkTreeHandler = GetWorkspaceTreeHandler();

            MergePathResolver pathResolver = MergePathResolverBuilder.BuildPathResolver(
                mWkInfo, mount, wkTreeHandler);

            OperationsApplierPath pathApplier = new OperationsApplierPath(mWkInfo, pathResolver);

            foreach (FileConflict fileConflict in modifiedOnSource)
            {
                // Each source-side file is mapped to its workspace path and checked for local
                // changes; the first hit stops the loop.
                string wkPath = pathApplier.GetDiffWkPath(fileConflict.Src);
                if (FileConflictChangeDetector.IsFileConflictOnChanged(mWkInfo, wkPath, wkTreeHandler))
                {
                    return true;
                }
            }

            return false;
        }

        bool IsEmptyMergeResult(MergeResult mergeResult)
        {
            // A null result or null conflicts count as empty.
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return true;

            if (mergeResult.ResultConflicts.IsEmpty())
                return true;

            return false;
        }

        bool ContainsFileConflicts(MergeResult mergeResult)
        {
            return mergeResult.ResultConflicts.FileConflicts.Count > 0;
        }

        bool ContainsDirectoryConflicts(MergeResult mergeResult)
        {
            // Xlink conflicts are left out here because the separate read-only and writable xlink
            // checks judge them.
            return mergeResult.ResultConflicts.GetAllDirectoryConflictsWithoutXlinkConflicts().Count > 0;
        }

        bool ContainsWritableXlinkConflicts(MergeResult mergeResult)
        {
            return mergeResult.ResultConflicts.WritableXlinkConflicts != null
                && mergeResult.ResultConflicts.WritableXlinkConflicts.Count > 0;
        }

        /// <summary>
        /// Only an xlink among the adds or deletes to apply counts; other xlink changes are left to
        /// the xlink conflict checks.
        /// </summary>
        bool ContainsAddedOrDeleteXlinks(MergeResult mergeResult)
        {
            foreach (DiffChanged diff in mergeResult.ResultConflicts.AddsToApply)
            {
                if (diff is DiffXlinkChanged)
                    return true;
            }

            foreach (DiffChanged diff in mergeResult.ResultConflicts.DeletesToApply)
            {
                if (diff is DiffXlinkChanged)
                    return true;
            }

            return false;
        }

        bool ContainsReadOnlyXlinkChanges(MergeResult mergeResult)
        {
            if (mergeResult.ResultConflicts.ReadonlyXlinkConflicts.Count > 0)
                return true;

            // A read-only xlink whose source was modified also stops the merge, even without a
            // read-only conflict entry. Writable ones are left to the writable-xlink checks.
            foreach (FileConflict fileConflict in mergeResult.ResultConflicts.FilesModifiedOnSource)
            {
                DiffXlinkChanged xlinkChanged = fileConflict.Src

                    as DiffXlinkChanged;

                if (xlinkChanged == null)
                    continue;

                if (!xlinkChanged.Xlink.Writable)
                    return true;
            }

            return false;
        }

        AffectedRuleSearcher GetAffectedRulesSearcher()
        {
            // Loaded and normalized once. Later calls, including nested xlink checks, reuse the
            // same searcher built from this workspace's rules.
            if (mAffectedRuleSearcher == null)
            {
                System.Collections.Generic.IList<Codice.Client.Commands.TransformerRule.ExtendedTransformerRule>
                    loadedRules = GetWorkspaceTreeHandler().GetTransformerRules(mWkInfo);

                System.Collections.Generic.IList<Codice.Client.BaseCommands.Update.Transformers.NormalizedRuleInfo> normalizedRules =
                    RulesNormalizer.NormalizeRules(loadedRules);

                mAffectedRuleSearcher = new AffectedRuleSearcher(normalizedRules);
            }

            return mAffectedRuleSearcher;
        }

        EditedXlinkChecker GetEditedXlinkChecker()
        {
            if (mEditedXlinkChecker == null)
                mEditedXlinkChecker = new EditedXlinkChecker(mWkInfo, GetWorkspaceTreeHandler());

            return mEditedXlinkChecker;
        }

        IWorkspaceTreeHandler GetWorkspaceTreeHandler()
        {
            // Created on first use. The finally block in IsValidUpdateMerge tests this field to
            // decide whether invalidation is needed.
            if (mWkTreeHandler == null)
                mWkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            return mWkTreeHandler;
        }

        MovedTransfomerRuleChecker GetMovedRuleChecker()
        {
            if (mMovedRuleChecker == null)
                mMovedRuleChecker = new MovedTransfomerRuleChecker(mWkInfo);

            return mMovedRuleChecker;
        }

        bool AreCloakedRulesDefined()
        {
            if (mCloakedFilter == null)
            {
                // Built once for the workspace root, then asked whether any rules apply to that
                // root path.
                mCloakedFilter = WkCloakedFilesFilter.CreateForWorkspace(
                    BaseCommands.Config.GlobalConfig.Instance, mWkInfo.ClientPath, true);
            }
            return mCloakedFilter.AreRulesDefinedForPath(mWkInfo.ClientPath);
        }

        ICloakedFilter mCloakedFilter;
        WorkspaceInfo mWkInfo;

        MovedTransfomerRuleChecker mMovedRuleChecker;
        AffectedRuleSearcher mAffectedRuleSearcher;
        IWorkspaceTreeHandler mWkTreeHandler;
        EditedXlinkChecker mEditedXlinkChecker;

        static readonly ILog mLog = LogManager.GetLogger("UpdateMergeChecker");
    }
}
