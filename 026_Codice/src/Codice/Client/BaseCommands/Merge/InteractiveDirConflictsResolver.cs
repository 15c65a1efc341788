/*
 * Resolves the directory conflicts of a merge result, either from configured automatic resolutions
 * or by prompting on the console. After each resolution that changes the merge, the merge is
 * recalculated. ResolveConflicts works through a queue of unsolved directory conflicts, and a
 * skipped conflict goes back to the end of the queue. Resolved conflicts are recorded in the
 * caller's solvedConflicts array. When a resolution changes the merge,
 * FindMerge.FindWithSolvedConflicts recalculates it and the queue is rebuilt from the new result.
 * Finally the method recurses into each resolved writable xlink conflict, using that xlink's own
 * source, result and resolved list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Merge
{
    internal class InteractiveDirConflictsResolver
    {
        internal InteractiveDirConflictsResolver(
            WorkspaceInfo wkInfo,
            ICmdNotifier cmdNotifier,
            IConsoleReader cmdReader,
            StoreMergeProgress storeMergeProgress,
            AutomaticConflictConfigurator configurator,
            IFilterMergeResult filter)
        {
            mConfigurator = configurator;
            mCmdNotifier = cmdNotifier;
            mCmdReader = cmdReader;
            mWkInfo = wkInfo;
            mMergeProgress = storeMergeProgress;
            mFilter = filter;
        }

        internal MergeResult ResolveConflicts(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount,
            MergeConflictArray solvedConflicts,
            TreeChangedNode changedTree,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            MergeResult result = mergeResult;

            // A null source or a result without conflicts is returned unchanged.
            if (mergeSource == null || MergeConflictsAre.Empty(mergeResult))
                return result;

            List<MergeConflict> unsolvedConflicts =
                result.ResultConflicts.GetUnsolvedDirectoryConflicts();

            IOperationsHandler opHandler =
                CmConnection.Get().GetOperationsHandler();

            IWorkspaceTreeHandler treeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            // The cherry-pick flag only affects how each conflict is printed.
            bool bIsCherrypickMerge = MergeOptionsChecker.IsCherrypick(
                mergeSource.mergeOptions);

            Queue conflictsQueue = GenerateConflictsQueue(result);

            // The loop ends only when every queued conflict has been resolved, or when a
            // recalculation leaves no unsolved directory conflicts.
            while (conflictsQueue.Count > 0)
            {
                DirectoryConflict conflict = conflictsQueue.Dequeue() as DirectoryConflict;

                if (!ResolveConflict(
                        conflict,
                        mount,
                        bIsCherrypickMerge))
                {
                    conflictsQueue.Enqueue(conflict);
                    continue;
                }

                TrackMergeEvent.DirectoryConflict(
                    mount.RepSpec,
                    conflict);

                // The contains check avoids recording the same conflict twice when it comes round
                // again after being requeued.
                if (!solvedConflicts.Contains(conflict))
                {
                    solvedConflicts.Add(conflict);
                }

                // A resolution that leaves the conflict unresolved or does not change the merge
                // result needs no recalculation; the current queue simply continues.
                if (!conflict.IsResolved() || !conflict.ResolutionChangesMergeResult())
                {
                    continue;
                }

                mergeSource.PreviousSolvedConflicts = solvedConflicts;

                try
                {
                    // The recalculation is not flagged as incoming, so the restriction checks and
                    // completion step inside Find are not run here.
                    result = FindMerge.FindWithSolvedConflicts(
                        mWkInfo,
                        mergeSource,
                        mount.Mount,
                        changedTree,
                        mMergeProgress,
                        solvedConflicts,
                        false,
                        opHandler,
                        treeHandler,
                        cloakedRulesLoader);
                }
                catch (CmConflictCannotBeResolvedException cantResolveEx)
                {
                    // When the chosen resolution cannot be applied, the error is shown, the
                    // conflict is queued again, and the last entry of solvedConflicts is dropped.
                    // That is where a newly recorded conflict was appended.
                    mCmdNotifier.NotifyError(cantResolveEx.Message);

                    conflictsQueue.Enqueue(conflict);

                    solvedConflicts.RemoveAt(solvedConflicts.Count - 1);
                    continue;
                }

                if (mFilter != null)
                    mFilter.Filter(mount, result);

                unsolvedConflicts.Remove(conflict);

                // Rebuilding the queue from the new result brings back conflicts that were skipped
                // earlier and are still unsolved. It also drops conflicts that the recalculation
                // made disappear.
                conflictsQueue = GenerateConflictsQueue(result);
            }

            if (result.ResultConflicts.WritableXlinkConflicts.Count == 0)
            {
                return result;
            }

            // Only resolved writable xlinks are descended into. Each one is resolved under a mount
            // point built from this mount, and its nested result is replaced with what the
            // recursion returns.
            foreach (ClientWritableXlinkConflict xlinkConflict in result.ResultConflicts.WritableXlinkConflicts)
            {
                if (!xlinkConflict.IsResolved())
                {
                    continue;
                }

                MountPointWithPath xlinkMountPoint =
                    XlinkMountPointBuilder.BuildXlinkMountPointWithServerPath(
                        xlinkConflict,
                        mount);

                xlinkConflict.XlinkMergeResult = ResolveConflicts(
                    xlinkConflict.XlinkMergeSource,
                    xlinkConflict.XlinkMergeResult,
                    xlinkMountPoint,
                    xlinkConflict.ResolvedConflicts,
                    changedTree,
                    cloakedRulesLoader);
            }

            return result;
        }

        /// <summary>
        /// A null result, null conflict data or null list all give an empty queue, which ends the
        /// caller's loop immediately.
        /// </summary>
        Queue GenerateConflictsQueue(MergeResult mergeResult)
        {
            Queue conflictsQueue = new Queue();

            if (mergeResult == null || mergeResult.ResultConflicts == null)
            {
                return conflictsQueue;
            }

            IList conflicts = mergeResult.ResultConflicts
                .GetUnsolvedDirectoryConflicts();

            if (conflicts == null)
                return conflictsQueue;

            foreach (DirectoryConflict conflict in conflicts)
            {
                conflictsQueue.Enqueue(conflict);
            }

            return conflictsQueue;
        }

        bool ResolveConflict(
            DirectoryConflict conflict,
            MountPointWithPath mount,
            bool bIsCherrypickMerge)
        {
            // Prints a header and the conflict description before asking for a resolution.
            mCmdNotifier.NotifyMessage(string.Format(
                "\n{0}",
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.StartResolveConflict)));

            mCmdNotifier.NotifyMessage(MergePrinter.GetConflictString(
                conflict, mount, bIsCherrypickMerge));

            return ResolveConflict(conflict);
        }

        bool ResolveConflict(DirectoryConflict conflict)
        {
            // A configured resolution is applied without prompting.
            if (TryConfiguredResolution(conflict))
            {
                mCmdNotifier.NotifyMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ResolutionConfigured));
                return true;
            }

            // Prompts repeatedly until the conflict reports itself resolved; unrecognised input
            // just prompts again. For example, the input " SRC " is trimmed and lowercased to
            // "src" and keeps the source.
            do
            {
                mCmdNotifier.NotifyMessage(string.Format(
                    "{0} \n\t0. {1}  1. {2}  2. {3}",
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ChooseResolution),
                        conflict.SrcDiff.Path),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Skip),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Destination),
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Source)));

                bool isRenameConflict = (
                    (conflict as IRenameResolution) != null);

                if (isRenameConflict)
                {
                    mCmdNotifier.NotifyMessage(string.Format(
                        "\t{0}",
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.AlsoThreeOption)));
                }

                string resolve = mCmdReader.ReadLine();

                resolve = resolve.Trim().ToLower();

                // Skipping returns false, which makes the caller put the conflict back at the end
                // of the queue.
                if (resolve == "skip" || resolve == "0")
                {
                    return false;
                }

                if (resolve == "1" ||
                    resolve == BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Destination) ||
                    resolve == "dst")
                {
                    (conflict as IKeepSrcDstResolution).KeepDestination();
                }

                if (resolve == "2" ||
                    resolve == BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Source) ||
                    resolve == "src")
                {
                    (conflict as IKeepSrcDstResolution).KeepSource();
                }

                if (isRenameConflict)
                {
                    // Option 3 is offered only for rename conflicts. The new destination name is
                    // trimmed, but its case is kept as typed.
                    if (resolve == "3")
                    {
                        mCmdNotifier.NotifyMessage(
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.EnterNewDestinationName));

                        resolve = mCmdReader.ReadLine().Trim();

                        (conflict as IRenameResolution).RenameDestination(resolve);
                    }
                }
            }
            while (!conflict.IsResolved());

            return true;
        }

        /// <summary>
        /// Only KeepSource and KeepDestination from the configurator are applied; any other type
        /// falls through to the console prompt.
        /// </summary>
        bool TryConfiguredResolution(DirectoryConflict conflict)
        {
            MergeContributorType resolutionType =
                mConfigurator.GetResolutionType(conflict);

            if (resolutionType == MergeContributorType.KeepSource)
            {
                (conflict as IKeepSrcDstResolution).KeepSource();
                return true;
            }

            if (resolutionType == MergeContributorType.KeepDestination)
            {
                (conflict as IKeepSrcDstResolution).KeepDestination();
                return true;
            }

            return false;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly StoreMergeProgress mMergeProgress;
        readonly ICmdNotifier mCmdNotifier;
        readonly AutomaticConflictConfigurator mConfigurator;
        readonly IConsoleReader mCmdReader;
        readonly IFilterMergeResult mFilter;

        /// <summary>
        /// When a filter is supplied, it is applied to every result produced by a recalculation.
        /// </summary>
        internal interface IFilterMergeResult
        {
            void Filter(
                MountPointWithPath mount, MergeResult mergeResult);
        }
    }
}
