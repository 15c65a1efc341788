/*
 * Collects code review comments of type Change that are not yet applied and have no discarded
 * reply, from reviews targeting a branch. The branch comes from the workspace selector or from a
 * given BranchInfo. Both paths build a "find review where ..." query, gather the review ids, and
 * then fetch comments from the first repository in the query result.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class LoadPendingChangesRequestedInReview
    {
        public static List<CodeReviewCommentInfo> FromCurrentBranch(WorkspaceInfo wkInfo)
        {
            SelectorInformation selectUserInformation =
                Plastic.API.GetSelectorUserInformation(wkInfo);

            // When the selector does not point at a branch, there is nothing to look up, so an
            // empty list is returned.
            if (!selectUserInformation.IsBranch)
                return new List<CodeReviewCommentInfo>(0);

            // Builds a condition of the form target='br:<spec>', where <spec> comes from
            // GetObjectSpec.
            return FromReviewCondition(wkInfo,
                string.Format("{0}{1}{2}", "target='br:",
                    selectUserInformation.GetObjectSpec(), "'"));
        }

        public static List<CodeReviewCommentInfo> FromWorkingBranch(
            WorkspaceInfo wkInfo,
            BranchInfo workingBranchInfo)
        {
            // A null branch yields an empty list instead of a query.
            if (workingBranchInfo == null)
                return new List<CodeReviewCommentInfo>(0);

            // Matches by numeric branch id. For example, id 42 gives "find review where
            // targetid=42".
            return FromReviewCondition(wkInfo,
                "targetid=" + workingBranchInfo.Id);
        }

        static List<CodeReviewCommentInfo> FromReviewCondition(
            WorkspaceInfo wkInfo,
            string reviewCondition)
        {
            string reviewQuery = "find review where " + reviewCondition;

            QueryResult queryResult = Plastic.API.FindQuery(
                wkInfo, reviewQuery);

            // No result set, or an empty first set, means there are no reviews, so comments are
            // never requested.
            if (queryResult.Result.Length == 0 || queryResult.Result[0].Count == 0)
                return new List<CodeReviewCommentInfo>(0);

            List<long> reviewIds = new List<long>(queryResult.Result[0].Count);

            foreach (ReviewInfo rev in queryResult.Result[0])
                reviewIds.Add(rev.Id);

            // Only the first result set and the first repository info are used.
            return GetNonDiscardedPendingReviewChanges(
                queryResult.RepInfos[0], reviewIds);
        }

        static List<CodeReviewCommentInfo> GetNonDiscardedPendingReviewChanges(
            RepositoryInfo repositoryInfo, List<long> reviewIds)
        {
            List<CodeReviewCommentInfo> result = new List<CodeReviewCommentInfo>();

            IList comments =
                Plastic.API.GetReviewCommentsFromReviewIds(
                    repositoryInfo.GetRepSpec(), reviewIds);

            // Keeps a comment only when its type is Change, AppliedInChangesetId is -1, and no
            // reply within the same comments list marks it discarded. This is why the whole list
            // is passed to AnyDiscarded.
            foreach (CodeReviewCommentInfo comment in comments)
            {
                if (comment.Type != CodeReviewCommentType.Change)
                    continue;

                if (comment.AppliedInChangesetId != -1)
                    continue;

                if (PlasticGui.WorkspaceWindow.CodeReview.Comments.HasCommentReply.AnyDiscarded(comment.Id, comments))
                    continue;

                result.Add(comment);
            }
            return result;
        }
    }
}
