/*
 * Wraps code review operations for a repository. Creating a review for a changeset or a branch
 * goes through CreateCodeReview, which builds a ReviewInfo and sends it to the review handler that
 * CmConnection returns for the repository's server. Editing and deleting use the same handler.
 * Lookup instead runs a find-review query through the supplied IBaseCommands and returns the first
 * row.
 */
using System.Collections;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class CodeReviewCmdImpl : CmdImpl
    {
        public CodeReviewCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        public ReviewInfo CreateCodeReviewForChangeset(
            RepositoryInfo repInfo,
            ChangesetInfo csetInfo,
            string title,
            int status,
            SEID assignee)
        {
            // A changeset review targets the changeset's ChangesetId, whereas the branch variant
            // below uses the branch's Id.
            return CreateCodeReview(
                repInfo, ObjectType.ChangeSet, csetInfo.ChangesetId,
                title, status, assignee);
        }

        public ReviewInfo CreateCodeReviewForBranch(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            string title,
            int status,
            SEID assignee)
        {
            return CreateCodeReview(repInfo, ObjectType.Branch, brInfo.Id,
                title, status, assignee);
        }

        public ReviewInfo GetCodeReviewInfo(
            IBaseCommands baseCommands,
            RepositoryInfo repInfo,
            long reviewId)
        {
            // The query is limited both by the numeric review id and by the repository spec, which
            // is written inside single quotes.
            IList[] queryResults = baseCommands.FindQuery(
                repInfo, string.Format(
                    "find review where id={0} on repository '{1}'",
                    reviewId, repInfo.GetRepSpec())).Result;

            // Returns null when there are no result lists or when the first list is empty.
            // Otherwise the first item of the first list is cast to ReviewInfo, so any other item
            // type would throw InvalidCastException.
            if (queryResults.Length == 0 || queryResults[0].Count == 0)
                return null;

            return (ReviewInfo)queryResults[0][0];
        }

        public void EditCodeReview(
            RepositoryInfo repInfo,
            ReviewInfo editedReviewInfo)
        {
            var conn = CmConnection.Get();
            // The edit is sent as a legacy review edit, keyed by the repository id.
            conn.GetReviewHandler(repInfo.Server).EditLegacyReview(repInfo.Id, editedReviewInfo);
        }

        public void DeleteCodeReview(
            RepositoryInfo repInfo,
            long reviewId)
        {
            CmConnection conn = CmConnection.Get();
            conn.GetReviewHandler(repInfo.Server).DeleteReview(repInfo.Id, reviewId);
        }

        ReviewInfo CreateCodeReview(
            RepositoryInfo repInfo,
            ObjectType type,
            long objId,
            string title,
            int status,
            SEID assignee)
        {
            // The same RepId is the target of the create call and is also stored inside the
            // ReviewInfo being created.
            RepId repId = repInfo.Id;

            CmConnection conn = CmConnection.Get();

            return conn.GetReviewHandler(repInfo.Server).CreateReview(repId, BuildReviewInfo(
                repId, type, objId, title, status, assignee));
        }

        ReviewInfo BuildReviewInfo(
            RepId repId,
            ObjectType type,
            long targetId,
            string title,
            int status,
            SEID assignee)
        {
            // Only the target, title, status, assignee and repository are set; every other
            // ReviewInfo member keeps its default value.
            ReviewInfo result = new ReviewInfo();

            result.TargetType = type;
            result.TargetId = targetId;
            result.Title = title;
            result.StatusId = status;
            result.Assignee = assignee;
            result.RepId = repId;

            return result;
        }
    }
}
