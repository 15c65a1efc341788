/*
 * Builds the numbers and captions for the Gluon incoming-changes summary.
 * GetPendingConflictsLabelData turns solved and total file conflict counts into a label model.
 * GetChangesToApplySummary walks every category of the tree and totals file counts and sizes per
 * kind of change, and GetChangesToApplySummaryText formats that total into a caption.
 */
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public static class BuildFilesSummaryData
    {
        public static PendingConflictsLabelData GetPendingConflictsLabelData(
            int solvedFileConflictsCount,
            int totalFileConflictsCount)
        {
            // For 5 conflicts with 2 solved this is 3, and the label text becomes "3/5".
            int filesPendingToResolve =
                totalFileConflictsCount - solvedFileConflictsCount;

            return new PendingConflictsLabelData(
                filesPendingToResolve,
                string.Format("{0}/{1}", filesPendingToResolve, totalFileConflictsCount),
                MergeViewTexts.GetFileConflictsCaption(totalFileConflictsCount, true));
        }

        public static MergeViewTexts.ChangesToApplySummary GetChangesToApplySummary(
            IncomingChangesTree incomingChangesTree)
        {
            MergeViewTexts.ChangesToApplySummary result =
                new MergeViewTexts.ChangesToApplySummary();

            foreach (IncomingChangeCategory category in incomingChangesTree.GetNodes())
            {
                // Conflicted and moved categories add nothing to the counts or sizes.
                if (category.CategoryType == IncomingChangeCategory.Type.Conflicted
                    ||
                    category.CategoryType == IncomingChangeCategory.Type.Moved)
                    continue;

                if (category.CategoryType == IncomingChangeCategory.Type.Changed ||
                   category.CategoryType == IncomingChangeCategory.Type.Added)
                {
                    foreach (IncomingChangeInfo changeInfo in category.GetChanges())
                    {
                        RevisionInfo revisionInfo = changeInfo.GetRevision();

                        // Changes without a revision and directory revisions are skipped, so only
                        // files are counted and sized.
                        if (revisionInfo == null)
                            continue;

                        if (revisionInfo.Type == EnumRevisionType.enDirectory)
                            continue;

                        if (category.CategoryType == IncomingChangeCategory.Type.Changed)
                        {
                            result.FilesToModify += 1;
                            result.SizeToModify += revisionInfo.Size;
                        }

                        if (category.CategoryType == IncomingChangeCategory.Type.Added)
                        {
                            result.FilesToAdd += 1;
                            result.SizeToAdd += revisionInfo.Size;
                        }

                        // Changed and added files both count toward the download totals: a changed
                        // file of 100 bytes and an added one of 50 give FilesToDownload 2 and
                        // SizeToDownload 150.
                        result.FilesToDownload += 1;
                        result.SizeToDownload += revisionInfo.Size;
                    }

                    // Skips the delete loop below, which applies only to category types not
                    // handled above.
                    continue;
                }

                foreach (IncomingChangeInfo changeInfo in category.GetChanges())
                {
                    RevisionInfo revisionInfo = changeInfo.GetRevision();

                    if (revisionInfo == null)
                        continue;

                    if (revisionInfo.Type == EnumRevisionType.enDirectory)
                        continue;

                    // Every remaining category's file revisions are totalled as deletions and
                    // never add to the download totals.
                    result.FilesToDelete += 1;
                    result.SizeToDelete += revisionInfo.Size;
                }
            }

            return result;
        }

        public static string GetChangesToApplySummaryText(
            IncomingChangesTree incomingChangesTree)
        {
            MergeViewTexts.ChangesToApplySummary info = GetChangesToApplySummary(
                incomingChangesTree);

            return MergeViewTexts.GetChangesToApplyCaption(info);
        }
    }
}
