/*
 * Builds the help conditions for a merge view: conflict counts, recursive-merge detection, merge
 * kind, completion, explain availability, and where incoming changes were opened from. Each helper
 * treats a missing merge result or missing collections as zero or false. This keeps the conditions
 * valid before a merge has been calculated.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.Help.Conditions
{
    public static class MergeConditions
    {
        public static List<Condition> Get(
            EnumMergeType mergeType,
            MergeResult mergeResult,
            ShowIncomingChangesFrom from,
            bool mergeHasFinished,
            bool explainMergeAvailable)
        {
            List<Condition> result = new List<Condition>();

            SecureCondition.Add(
                "merge-conflicts-count",
                () => GetConflictsCount(mergeResult),
                result);

            SecureCondition.Add(
                "merge-directory-conflicts-count",
                () => GetDirectoryConflictsCount(mergeResult),
                result);

            SecureCondition.Add(
                "recursive-merge",
                () => IsRecursiveMerge(mergeResult),
                result);

            // The merge-to classification is computed once here, and the delegate returns the
            // stored flag.
            bool isServerSideMerge =
                IsServerSideMerge(mergeType);

            SecureCondition.Add(
                "server-side-merge",
                () => isServerSideMerge,
                result);

            SecureCondition.Add(
                "merge-finished",
                () => mergeHasFinished,
                result);

            SecureCondition.Add(
                "explain-merge-available",
                () => explainMergeAvailable,
                result);

            // The two origin conditions are mutually exclusive. Any other ShowIncomingChangesFrom
            // value makes both false.
            SecureCondition.Add(
                "incoming-changes-from-checkin",
                () => from == ShowIncomingChangesFrom.Checkin,
                result);

            SecureCondition.Add(
                "incoming-changes-from-update",
                () => from == ShowIncomingChangesFrom.Update,
                result);

            SecureCondition.Add(
                "is-incoming-merge",
                () => mergeType == EnumMergeType.IncomingMerge,
                result);

            return result;
        }

        /// <summary>
        /// Returns 0 when there is no result or no conflict collection. Otherwise it delegates to
        /// TotalConflictCount.
        /// </summary>
        static int GetConflictsCount(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return 0;

            if (mergeResult.ResultConflicts == null)
                return 0;

            return TotalConflictCount.Get(mergeResult);
        }

        /// <summary>
        /// Counts only unsolved directory conflicts, so solved ones drop out of the condition as
        /// the user resolves them.
        /// </summary>
        static int GetDirectoryConflictsCount(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return 0;

            if (mergeResult.ResultConflicts == null)
                return 0;

            return mergeResult.ResultConflicts.GetUnsolvedDirectoryConflicts().Count;
        }

        static bool IsServerSideMerge(EnumMergeType mergeType)
        {
            return MergeTypeClassifier.IsMergeTo(mergeType);
        }

        /// <summary>
        /// A merge is recursive when there are several common ancestors. Two ancestor changeset ids
        /// give true, while one or none gives false.
        /// </summary>
        static bool IsRecursiveMerge(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return false;

            if (mergeResult.AncestorCsetIds == null)
                return false;

            return mergeResult.AncestorCsetIds.Length > 1;
        }
    }
}
