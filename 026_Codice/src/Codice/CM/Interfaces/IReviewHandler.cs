using System;
using System.Collections.Generic;
using Codice.CM.Common;

namespace Codice.CM.Interfaces
{
    /// <summary>
    /// Provides the methods to handle a repository Reviews.
    /// </summary>
    public interface IReviewHandler
    {
        /// <summary>
        /// Creates a new Review in the Rep
        /// </summary>
        /// <param name="repId">The rep id to create the Review in.</param>
        /// <param name="rwInfo">
        /// A ReviewInfo structure containing the Review data
        /// that will be created in the repository.</param>
        ReviewInfo CreateReview(RepId repId, ReviewInfo rwInfo);

        /// <summary>
        /// Deletes the Review.
        /// </summary>
        /// <param name="repId">The rep id with which the Code Review is associated.</param>
        /// <param name="reviewId">The Review Id.</param>
        void DeleteReview(RepId repId, long reviewId);

        /// <summary>
        /// Modifies a specific Review.
        /// </summary>
        /// <param name="repId">The Rep Id.</param>
        /// <param name="editedReview">A ReviewInfo structure with the new review data to be edited. Immutable data is required in the structure even if it is not edited (i.e. StartedDate).</param>
        /// <remarks>This method implementation is method EditReviewTitle plus the ability of automatically edit comments when the review is removed or added as a reference of a comment.</remarks>
        ReviewInfo EditLegacyReview(RepId repId, ReviewInfo editedReview);

        /// <summary>
        /// Modifies the Review title.
        /// </summary>
        /// <param name="repId">The Rep Id.</param>
        /// <param name="reviewId">The Review Id.</param>
        /// <param name="title">The new Review title.</param>
        void EditReviewTitle(RepId repId, long reviewId, String title);

        /// <summary>
        /// Adds a comment in the specific review
        /// </summary>
        /// <param name="repId">The rep id with which the Code Review is associated with.</param>
        /// <param name="commentInfo">The ReviewCommentInfo containing the comment information.</param>
        ReviewCommentInfo CreateComment(
            RepId repId,
            ReviewCommentInfo commentInfo);

        /// <summary>
        /// Deletes a comment of the review
        /// </summary>
        /// <param name="repId">The Rep Id.</param>
        /// <param name="commentId">The Comment Id</param>
        void DeleteComment(RepId repId, long commentId);

        /// <summary>
        /// Modifies a Code Review comment.
        /// </summary>
        /// <param name="repId">Id of the Rep</param>
        /// <param name="editedComment">ReviewCommentInfo with the new comment body</param>
        ReviewCommentInfo EditComment(RepId repId, ReviewCommentInfo editedComment);

        /// <summary>
        /// Creates a comment on a review at the given revision, location and changeset, and returns
        /// the id of the new comment.
        /// </summary>
        long CreateCodeReviewComment(
            RepId repId, long reviewId, string comment, CodeReviewCommentType type,
            long revisionId, string locationSpec, long changesetId);

        /// <summary>
        /// Replies to an existing comment and returns the id of the reply.
        /// </summary>
        long CreateCodeReviewCommentReply(
            RepId repId, long parentCommentId, string comment, CodeReviewCommentType type);

        /// <summary>
        /// This method is used to set a Code Review Comment as applied in a given changeset
        /// </summary>
        /// <param name="repId">The Rep Id</param>
        /// <param name="codeReviewCommentId">The Code Review comment ID</param>
        /// <param name="changesetId">The Changeset ID</param>
        void SetCodeReviewCommentAppliedInChangeset(
            RepId repId, long codeReviewCommentId, long changesetId);

        /// <summary>
        /// Returns the reviewers of the review.
        /// </summary>
        List<CodeReviewerInfo> GetReviewers(RepId repId, long reviewId);

        /// <summary>
        /// Returns the reviews linked to an object, given by its type and id.
        /// </summary>
        List<ReviewInfo> GetReviewsByTypeId(RepId repId, ObjectType type, long id);

        /// <summary>
        /// Adds a reviewer and returns that reviewer's information.
        /// </summary>
        CodeReviewerInfo AddReviewer(
            RepId repId, long reviewId, SEID reviewer);

        /// <summary>
        /// Removes a reviewer, identified by SEID, from the review.
        /// </summary>
        void RemoveReviewer(
            RepId repId, long reviewId, SEID reviewer);

        /// <summary>
        /// Sets the review status of one reviewer.
        /// </summary>
        CodeReviewerInfo UpdateReviewer(
            RepId repId, long reviewId,
            SEID reviewer,
            CodeReviewStatus status);
    }
}
