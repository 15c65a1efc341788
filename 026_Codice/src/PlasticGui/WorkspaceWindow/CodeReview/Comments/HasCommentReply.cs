/*
 * Answers whether a comment has a reply in a given list, either any reply or one of discarded
 * type. Each check is a linear scan that stops at the first child whose ParentCommentId equals the
 * comment's id. Both AnyDiscarded overloads share IsDiscardedChild, and an empty list gives false.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CodeReview.Comments
{
    public static class HasCommentReply
    {
        public static bool Any(
            long commentId,
            List<CodeReviewCommentIndented> comments)
        {
            foreach (CodeReviewCommentIndented comment in comments)
            {
                if (comment.Comment.ParentCommentId == commentId)
                    return true;
            }

            return false;
        }

        public static bool AnyDiscarded(
            long commentId,
            List<CodeReviewCommentIndented> comments)
        {
            foreach (CodeReviewCommentIndented comment in comments)
            {
                if (IsDiscardedChild(comment.Comment, commentId))
                    return true;
            }

            return false;
        }

        public static bool AnyDiscarded(
            long commentId,
            System.Collections.IList comments)
        {
            // The IList overload casts each element to CodeReviewCommentInfo as it loops, so an
            // element of another type throws InvalidCastException.
            foreach (CodeReviewCommentInfo comment in comments)
            {
                if (IsDiscardedChild(comment, commentId))
                    return true;
            }

            return false;
        }

        static bool IsDiscardedChild(
            CodeReviewCommentInfo child,
            long parentCommentId)
        {
            return child.Type == CodeReviewCommentType.Discarded
                && child.ParentCommentId == parentCommentId;
        }
    }
}
