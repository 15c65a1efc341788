// Stand-in for the version-control server's code review handler: creates the code reviews of the store's
// repositories, each of a changeset or a branch that exists (they are listed by find queries, see Queries);
// the other calls are not served.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class ReviewHandler : IReviewHandler
    {
        internal ReviewHandler(Store store)
        {
            mStore = store;
        }

        public ReviewInfo CreateReview(RepId repId, ReviewInfo rwInfo)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                if (rwInfo.TargetType == ObjectType.ChangeSet)
                    repository.GetChangeset(rwInfo.TargetId);
                else
                    repository.GetBranch(rwInfo.TargetId);

                ReviewInfo result = repository.New(new ReviewInfo
                {
                    Title = rwInfo.Title, Comment = rwInfo.Comment, Assignee = rwInfo.Assignee,
                    StatusId = rwInfo.StatusId, TargetId = rwInfo.TargetId, TargetType = rwInfo.TargetType
                });
                result.UtcModifiedTimeStamp = result.UtcTimeStamp;
                repository.Reviews.Add(result);
                mStore.OnRollback(() => repository.Reviews.Remove(result));
                return result;
            }
        }

        public void DeleteReview(RepId repId, long reviewId) { throw new NotSupportedException(); }
        public ReviewInfo EditLegacyReview(RepId repId, ReviewInfo editedReview) { throw new NotSupportedException(); }
        public void EditReviewTitle(RepId repId, long reviewId, String title) { throw new NotSupportedException(); }
        public ReviewCommentInfo CreateComment(RepId repId, ReviewCommentInfo commentInfo) { throw new NotSupportedException(); }
        public void DeleteComment(RepId repId, long commentId) { throw new NotSupportedException(); }
        public ReviewCommentInfo EditComment(RepId repId, ReviewCommentInfo editedComment) { throw new NotSupportedException(); }
        public long CreateCodeReviewComment(RepId repId, long reviewId, string comment, CodeReviewCommentType type, long revisionId, string locationSpec, long changesetId) { throw new NotSupportedException(); }
        public long CreateCodeReviewCommentReply(RepId repId, long parentCommentId, string comment, CodeReviewCommentType type) { throw new NotSupportedException(); }
        public void SetCodeReviewCommentAppliedInChangeset(RepId repId, long codeReviewCommentId, long changesetId) { throw new NotSupportedException(); }
        public List<CodeReviewerInfo> GetReviewers(RepId repId, long reviewId) { throw new NotSupportedException(); }
        public List<ReviewInfo> GetReviewsByTypeId(RepId repId, ObjectType type, long id) { throw new NotSupportedException(); }
        public CodeReviewerInfo AddReviewer(RepId repId, long reviewId, SEID reviewer) { throw new NotSupportedException(); }
        public void RemoveReviewer(RepId repId, long reviewId, SEID reviewer) { throw new NotSupportedException(); }
        public CodeReviewerInfo UpdateReviewer(RepId repId, long reviewId, SEID reviewer, CodeReviewStatus status) { throw new NotSupportedException(); }

        readonly Store mStore;
    }
}
