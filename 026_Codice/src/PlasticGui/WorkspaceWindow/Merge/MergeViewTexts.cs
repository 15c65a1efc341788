/*
 * Builds the merge view's user-facing strings by picking localization keys from the merge state
 * and filling in counts and sizes. Most methods first branch on whether the view shows incoming
 * changes or a merge-to, and then on a count. Pluralize chooses the singular key only when the
 * count is exactly 1. Captions for change groups all go through GetCategoryCaption, which joins
 * the category label to either an item count or a selected-of-total header using the shared "{0} -
 * {1}" template. The class keeps no state, so its methods can be called in any order.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeViewTexts
    {
        /// <summary>
        /// Counts and sizes of the file operations a merge will apply. GetChangesToApplyCaption
        /// builds its text only from the download and delete figures.
        /// </summary>
        public struct ChangesToApplySummary
        {
            public int FilesToDownload;
            public int FilesToModify;
            public int FilesToAdd;
            public int FilesToDelete;

            /// <summary>
            /// Each size is the total for the matching count above and is passed unchanged to
            /// SizeConverter.ConvertToSizeString for display.
            /// </summary>
            public long SizeToDownload;
            public long SizeToModify;
            public long SizeToAdd;
            public long SizeToDelete;
        }

        /// <summary>
        /// Returns the status line for a merge result. A null result reads as no merges detected.
        /// An incoming view only tells merge-not-needed apart from ready. Other views map each
        /// listed status to its own message and then fall back.
        /// </summary>
        public static string GetTextForStatus(MergeResult mergeResult, bool isIncomingMerge)
        {
            if (mergeResult == null)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeNoMergesDetected);

            // Incoming views never reach the switch below, so any status other than
            // MergeNotNeeded, NotConnected included, shows the incoming ready text.
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    mergeResult.ResultStatus == MergeResultStatus.MergeNotNeeded ?
                        PlasticLocalization.Name.IncomingChangesSummaryStatusNoMergesDetected :
                        PlasticLocalization.Name.IncomingChangesSummaryStatusMergeReady);

            switch (mergeResult.ResultStatus)
            {
                case MergeResultStatus.MergeNotNeeded:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeNoMergesDetected);

                case MergeResultStatus.AlreadySubtracted:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeAlreadySubtracted);

                case MergeResultStatus.MergeNotNeededAlreadyConnected:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeAlreadyConnected);

                case MergeResultStatus.NotConnected:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeNotConnected);

                case MergeResultStatus.InvalidInterval:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeInvalidInterval);
            }

            // Any status the switch does not match ends here, and IsEmptyMergeLinkNeeded chooses
            // between the empty-merge-link message and the ready message.
            return PlasticLocalization.GetString(
                IsEmptyMergeLinkNeeded(mergeResult) ? 
                    PlasticLocalization.Name.MergeApplyEmptyMergeLink :
                    PlasticLocalization.Name.MergeReady);
        }

        /// <summary>
        /// The merge-to flag takes precedence over conflicts: with isMergeTo true the check-in text
        /// is returned even when file conflicts remain.
        /// </summary>
        public static string GetProcessMergesButtonText(
            bool hasFileConflicts, bool isIncomingMerge, bool isMergeTo)
        {
            if (isMergeTo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.CheckinMergeTo);

            return GetProcessMergeButtonText(hasFileConflicts, isIncomingMerge);
        }

        /// <summary>
        /// Precedence is conflicts, then incoming, then plain apply. For example, hasfileConflicts
        /// true together with isIncomingMerge true gives the resolve-conflicts text.
        /// </summary>
        public static string GetProcessMergeButtonText(bool hasfileConflicts, bool isIncomingMerge)
        {
            if (hasfileConflicts)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ResolveConflictsButton);

            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.UpdateWorkspace);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ApplyChangesButton);
        }

        /// <summary>
        /// The count only selects the singular or plural key and is not passed as a format
        /// argument, unlike the title and warning methods further down.
        /// </summary>
        public static string GetDirectoryConflictsUnsolvedCaption(int conflictsCount)
        {
            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.DirectoryConflictsUnsolvedCaptionSingular,
                    PlasticLocalization.Name.DirectoryConflictsUnsolvedCaptionPlural,
                    conflictsCount));
        }

        /// <summary>
        /// Uses the incoming-view keys when isIncomingMerge is set. As with the directory caption,
        /// the count only chooses singular or plural.
        /// </summary>
        public static string GetFileConflictsCaption(int conflictsCount, bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    Pluralize(
                        PlasticLocalization.Name.FileConflictsCaptionForIncomingViewSingular,
                        PlasticLocalization.Name.FileConflictsCaptionForIncomingViewPlural,
                        conflictsCount));

            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.FileConflictsCaptionSingular,
                    PlasticLocalization.Name.FileConflictsCaptionPlural,
                    conflictsCount));
        }

        /// <summary>
        /// A null revision or a directory gives an empty string, so size cells stay blank. Files
        /// get their Size formatted by SizeConverter.
        /// </summary>
        public static string GetSizeText(RevisionInfo revisionInfo)
        {
            if (revisionInfo == null)
                return string.Empty;

            if (revisionInfo.Type == EnumRevisionType.enDirectory)
                return string.Empty;

            return SizeConverter.ConvertToSizeString(revisionInfo.Size);
        }

        /// <summary>
        /// Passes the revision's Owner value to the UserInfo lookup that resolves a SEID to a name
        /// on the default server. A null revision gives an empty string.
        /// </summary>
        public static string GetOwnerText(RevisionInfo revisionInfo)
        {
            if (revisionInfo == null)
                return string.Empty;

            return UserInfo.Get().GetNameFromSeidOnDefaultServer(revisionInfo.Owner);
        }

        /// <summary>
        /// Describes what applying the merge will do on disk, and returns empty when both the
        /// download and delete counts are zero. Example: 3 downloads and 1 delete give the plural
        /// download text (filled with 3 and its size) joined to the singular delete text (filled
        /// with its size) as "download - delete".
        /// </summary>
        public static string GetChangesToApplyCaption(ChangesToApplySummary summary)
        {
            if (summary.FilesToDownload == 0 &&
                summary.FilesToDelete == 0)
            {
                return string.Empty;
            }

            // Singular keys take only the size, while plural keys take the count and then the
            // size. A count of zero or below leaves this part empty.
            string downloadCaption = summary.FilesToDownload <= 0 ? string.Empty :
                summary.FilesToDownload == 1 ?
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CallFunctionWillDownloadNewItemsToDiskSingular,
                        SizeConverter.ConvertToSizeString(summary.SizeToDownload)) :
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CallFunctionWillDownloadNewItemsToDiskPlural,
                        summary.FilesToDownload,
                        SizeConverter.ConvertToSizeString(summary.SizeToDownload));

            string deleteCaption = summary.FilesToDelete <= 0 ? string.Empty :
                summary.FilesToDelete == 1 ?
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CallFunctionWillDeleteFromDiskSingular,
                        SizeConverter.ConvertToSizeString(summary.SizeToDelete)) :
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CallFunctionWillDeleteFromDiskPlural,
                        summary.FilesToDelete,
                        SizeConverter.ConvertToSizeString(summary.SizeToDelete));

            // When only one part has text it is returned alone, without the separator. A negative
            // count can get past the guard above and leave both parts empty, in which case the
            // result is empty.
            if (string.IsNullOrEmpty(downloadCaption))
                return deleteCaption;

            if (string.IsNullOrEmpty(deleteCaption))
                return downloadCaption;

            return string.Format(
                CATEGORY_HEADER_FORMAT,
                downloadCaption,
                deleteCaption);
        }

        /// <summary>
        /// Every category caption method accepts a checkedChangesCount of -1 to show a plain item
        /// count instead of a selected-of-total header; see GetCategoryCaption.
        /// </summary>
        public static string GetDirectoryStructureConflictsCaption(
            int totalChangesCount, int checkedChangesCount)
        {
            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangesWithDirectoryConflictsCategory),
                totalChangesCount, checkedChangesCount);
        }

        public static string GetFileChangesInConflictCaption(
            int totalChangesCount, int checkedChangesCount, bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return GetCategoryCaption(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeFileChangesInConflictForIncomingViewCategory),
                    totalChangesCount, checkedChangesCount);

            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeFileChangesInConflictCategory),
                    totalChangesCount, checkedChangesCount);
        }

        /// <summary>
        /// Remark methods ignore counts and differ only by returning the incoming-view wording when
        /// isIncomingMerge is set.
        /// </summary>
        public static string GetFileChangesInConflictRemark(bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeFileChangesInConflictRemarkForIncomingView);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeFileChangesInConflictRemark);
        }

        public static string GetChangesMadeInSourceOfMergeCaption(
            int totalChangesCount, int checkedChangesCount, bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return GetCategoryCaption(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeChangesMadeInSourceOfMergeForIncomingViewCategory),
                    totalChangesCount, checkedChangesCount);

            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeChangesMadeInSourceOfMergeCategory),
                    totalChangesCount, checkedChangesCount);
        }

        public static string GetChangesMadeInSourceOfMergeRemark(bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeChangedOnSrcForIncomingView);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeChangedOnSrc);
        }

        public static string GetMovesToApplyCaption(
            int totalChangesCount, int checkedChangesCount)
        {
            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeMovesToApplyCategory),
                totalChangesCount, checkedChangesCount);
        }

        /// <summary>
        /// The path argument fills only the non-incoming remark; the incoming remark takes no
        /// arguments.
        /// </summary>
        public static string GetMovesToApplyRemark(string path, bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeMovesToApplyRemarkForIncomingView);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeMovesToApplyRemark, path);
        }

        public static string GetDeletesToApplyCaption(
            int totalChangesCount, int checkedChangesCount)
        {
            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeDeletesToApplyCategory),
                totalChangesCount, checkedChangesCount);
        }

        public static string GetDeletesToApplyRemark(bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeDeletesToApplyRemarkForIncomingView);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeDeletesToApplyRemark);
        }

        public static string GetNewItemsToDownloadCaption(
            int totalChangesCount, int checkedChangesCount)
        {
            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeNewItemsToDownloadCategory),
                totalChangesCount, checkedChangesCount);
        }

        public static string GetNewItemsToDownloadRemark(bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeNewItemsToDownloadRemarkForIncomingView);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeNewItemsToDownloadRemark);
        }

        public static string GetFilesystemPermissionsChangesToApply(
            int totalChangesCount, int checkedChangesCount)
        {
            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeFileSystemPermissionsChangesToApplyCategory),
                totalChangesCount, checkedChangesCount);
        }

        public static string GetFilesystemPermissionsChangesToApplyRemark(
            bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeFileSystemPermissionsChangesToApplyRemarkForIncomingView);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeFileSystemPermissionsChangesToApplyRemark);
        }

        public static string GetDiscardedConflictsCaption(
            int totalChangesCount, int checkedChangesCount)
        {
            return GetCategoryCaption(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeDiscardedConflictsCategory),
                totalChangesCount, checkedChangesCount);
        }

        /// <summary>
        /// Unlike the caption methods above, this method and the ones below pass the count both to
        /// Pluralize and as the format argument of the chosen string.
        /// </summary>
        public static string GetDiscardedConflictsTitle(int conflictsCount)
        {
            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.MergeWarningsTitleSingular,
                    PlasticLocalization.Name.MergeWarningsTitlePlural,
                    conflictsCount),
                conflictsCount);
        }

        /// <summary>
        /// Formats a warning as "Severity: Message", using the string form of Severity.
        /// </summary>
        public static string GetDiscardedConflictRemark(
            MergeWarningMessage mergeWarningMessage)
        {
            return string.Format("{0}: {1}",
                mergeWarningMessage.Severity, mergeWarningMessage.Message);
        }

        public static string GetFileMergeTitle(int count)
        {
            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.FileMergeTitleSingular,
                    PlasticLocalization.Name.FileMergeTitlePlural,
                    count),
                count);
        }

        /// <summary>
        /// Lets the caller supply its own singular and plural keys; the count chooses between them
        /// and also fills the chosen string.
        /// </summary>
        public static string GetDiscardedWarningText(
            PlasticLocalization.Name discardedHeaderKey,
            PlasticLocalization.Name discardedHeaderKeyPlural,
            int count)
        {
            return PlasticLocalization.GetString(
                Pluralize(discardedHeaderKey, discardedHeaderKeyPlural, count),
                count);
        }

        /// <summary>
        /// Precedence is file conflicts, then incoming, then applying changes, the same order
        /// GetProcessMergeButtonText uses.
        /// </summary>
        public static string GetPendingDirectoryConflictsWarning(
            bool hasFileConflicts, int pendingCount, bool isIncomingMerge)
        {
            if (hasFileConflicts)
                return PlasticLocalization.GetString(
                    Pluralize(
                        PlasticLocalization.Name.PendingDirectoryConflictsResolvingConflictsSingular,
                        PlasticLocalization.Name.PendingDirectoryConflictsResolvingConflictsPlural,
                        pendingCount),
                    pendingCount);

            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    Pluralize(
                        PlasticLocalization.Name.PendingDirectoryConflictsUpdatingWorkspaceSingular,
                        PlasticLocalization.Name.PendingDirectoryConflictsUpdatingWorkspacePlural,
                         pendingCount),
                    pendingCount);

            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.PendingDirectoryConflictsApplyingChangesSingular,
                    PlasticLocalization.Name.PendingDirectoryConflictsApplyingChangesPlural,
                     pendingCount),
                pendingCount);
        }

        /// <summary>
        /// The number of solved directory conflicts both selects and fills the confirm-recalculate
        /// question.
        /// </summary>
        public static string GetSolvedDirectoryConflictQuestion(int solvedCount)
        {
            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.ConfirmRecalculateMergeSingular,
                    PlasticLocalization.Name.ConfirmRecalculateMergePlural,
                    solvedCount),
                solvedCount);
        }

        /// <summary>
        /// Here the incoming flag takes precedence over merge-to, the reverse of the order in
        /// GetProcessMergesButtonText.
        /// </summary>
        public static string GetMergeKeepingSourceChangesMenuItemText(
            bool isIncomingMerge, bool isMergeTo)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesMenuItemMergeKeepingSourceChanges);

            if (isMergeTo)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeToMenuItemMergeKeepingSourceChanges);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeKeepingSourceChanges);
        }

        public static string GetMergeKeepingWorkspaceChangesMenuItemText(
            bool isIncomingMerge, bool isMergeTo)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesMenuItemMergeKeepingWorkspaceChanges);

            // Merge-to uses the destination-changes key where the other views use the
            // workspace-changes key.
            if (isMergeTo)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeToMenuItemMergeKeepingDestinationChanges);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeKeepingWorkspaceChanges);
        }

        /// <summary>
        /// Incoming views word the diff as yours against incoming; other views as source against
        /// destination.
        /// </summary>
        public static string GetDiffSourceWithDestinationMenuItemText(bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesMenuItemDiffYoursWithIncoming);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffSourceWithDestination);
        }

        public static string GetDiffSourceWithAncestorMenuItemText(bool isIncomingMerge)
        {
            if (isIncomingMerge)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesMenuItemDiffIncomingChanges);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffSourceWithAncestor);
        }

        /// <summary>
        /// Used by GetCategoryCaption for its unselected form; the count both chooses and fills the
        /// key.
        /// </summary>
        static string GetItemsCountCaption(int count)
        {
            return PlasticLocalization.GetString(
                Pluralize(
                    PlasticLocalization.Name.ItemsCountSingular,
                    PlasticLocalization.Name.ItemsCountPlural,
                    count),
                count);
        }

        /// <summary>
        /// Joins a category label to counts. A checkedChangesCount of -1 gives "label N items".
        /// Otherwise the label is first put into the header with "{0} - {1}", and that result is
        /// then used as a format string that receives the checked count as argument 0 and, in the
        /// plural case, the total as argument 1. For example, total 5 and checked 2 use the plural
        /// header with 2 and 5. Because of this second formatting step, braces in the label would
        /// be read as placeholders.
        /// </summary>
        static string GetCategoryCaption(
            string categoryText, int totalChangesCount, int checkedChangesCount)
        {
            if (checkedChangesCount == -1)
            {
                return string.Format(
                    "{0} {1}", categoryText, GetItemsCountCaption(totalChangesCount));
            }

            // The singular header is chosen by the total, not by the checked count, so a total of
            // 1 with 0 checked still uses it.
            return totalChangesCount == 1 ?
                string.Format(GetItemsSelectedSingular(categoryText), checkedChangesCount) :
                string.Format(GetItemsSelectedPlural(categoryText), checkedChangesCount, totalChangesCount);
        }

        static string GetItemsSelectedSingular(string categoryText)
        {
            string header = PlasticLocalization.GetString(
                PlasticLocalization.Name.ItemsSelectedSingular);

            return string.Format(CATEGORY_HEADER_FORMAT, categoryText, header);
        }

        static string GetItemsSelectedPlural(string categoryText)
        {
            string header = PlasticLocalization.GetString(
                PlasticLocalization.Name.ItemsSelectedPlural);

            return string.Format(CATEGORY_HEADER_FORMAT, categoryText, header);
        }

        /// <summary>
        /// True only for a non-null result whose status is MergeNotNeeded and whose ResultConflicts
        /// reports no conflicts.
        /// </summary>
        static bool IsEmptyMergeLinkNeeded(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return false;

            return mergeResult.ResultStatus == MergeResultStatus.MergeNotNeeded &&
                !mergeResult.ResultConflicts.HasConflicts();
        }

        /// <summary>
        /// Returns the singular key only for exactly 1. Zero and negative counts get the plural
        /// key, so zero is shown in the plural form.
        /// </summary>
        static PlasticLocalization.Name Pluralize(
            PlasticLocalization.Name singularKey,
            PlasticLocalization.Name pluralKey,
            int count)
        {
            if (count == 1)
                return singularKey;

            return pluralKey;
        }

        /// <summary>
        /// Template that joins two caption parts with a dash, used both for the download/delete
        /// caption and for category headers.
        /// </summary>
        const string CATEGORY_HEADER_FORMAT = "{0} - {1}";
    }
}
