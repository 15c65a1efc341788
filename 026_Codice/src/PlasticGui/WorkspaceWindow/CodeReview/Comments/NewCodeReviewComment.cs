/*
 * Builds a blank draft comment and returns it laid out by CodeReviewCommentsIndentation.Build.
 * Create indents a list that holds just the new comment, with parent id -1. Reply copies the
 * caller's comments, appends the new one under the given parent and indents the whole set, so the
 * draft lands among its siblings. Every draft gets ID as its id, empty text, the current UTC time
 * and the current user's SEID as owner.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CodeReview.Comments
{
    public static class NewCodeReviewComment
    {
        public static List<CodeReviewCommentIndented> Create(
            long reviewId,
            long revisionId,
            long changesetId,
            int line,
            SEID currentSEID)
        {
            return CodeReviewCommentsIndentation.Build(
                new List<CodeReviewCommentInfo>
                {
                    CreateNewComment(
                        reviewId,
                        revisionId,
                        changesetId,
                        -1L,
                        CodeReviewCommentType.Comment,
                        line,
                        currentSEID)
                });
        }

        public static List<CodeReviewCommentIndented> Reply(
            long reviewId,
            long revisionId,
            long changesetId,
            long parentId,
            CodeReviewCommentType type,
            int line,
            SEID currentSEID,
            List<CodeReviewCommentInfo> comments)
        {
            // A copy, so the caller's list is left without the draft.
            return CodeReviewCommentsIndentation.Build(
                new List<CodeReviewCommentInfo>(comments)
                {
                    CreateNewComment(
                        reviewId,
                        revisionId,
                        changesetId,
                        parentId,
                        type,
                        line,
                        currentSEID)
                });
        }

        static CodeReviewCommentInfo CreateNewComment(
            long reviewId,
            long revisionId,
            long changesetId,
            long parentId,
            CodeReviewCommentType type,
            int line,
            SEID currentSEID)
        {
            return new CodeReviewCommentInfo
            {
                ReviewId = reviewId,
                RevisionId = (int)revisionId,
                Id = ID,
                ParentCommentId = parentId,
                Type = type,
                Comment = string.Empty,
                UtcTimeStamp = DateTime.UtcNow,
                Owner = currentSEID,
                LocationSpec = line.ToString(),
                ChangesetId = changesetId,
                AppliedInChangesetId = -1L
            };
        }

        /// <summary>
        /// The id that each draft from CreateNewComment carries; because it is public, other code
        /// can compare a comment's id with it.
        /// </summary>
        public const long ID = -1L;
    }
}
