/*
 * Builds the help conditions for a code review: counts of new-comment and apply-change events,
 * whether the review has pending comments, and whether the current user is the reviewer. Every
 * value is registered through SecureCondition.Add.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.CodeReview.Summary;

namespace PlasticGui.Help.Conditions
{
    public static class CodeReviewConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events,
            CommentSummaryData comments,
            SEID currentSEID,
            SEID reviewer)
        {
            List<Condition> result = new List<Condition>();

            SecureCondition.Add("codereview-new-comment-count",
                () => events.GetEventCount("codereview-new-comment"),
                result);

            SecureCondition.Add("codereview-apply-change-count",
                () => events.GetEventCount("codereview-apply-change"),
                result);

            // The pending-comments check runs here, before registration, and the delegate only
            // returns the stored result. When no comment summary is given, the condition is false.
            bool commentsHasPendingComments = false;
            if (comments != null)
                commentsHasPendingComments =
                    comments.HasPendingComments();

            SecureCondition.Add(
                "codereview-with-pending-comments",
                () => commentsHasPendingComments,
                result);

            SecureCondition.Add(
                "is-reviewer",
                () => IsReviewer(currentSEID, reviewer),
                result);

            return result;
        }

        /// <summary>
        /// Returns the Equals result boxed as object rather than bool. It relies on SEID equality
        /// between the current identity and the reviewer, so a null currentSEID fails here.
        /// </summary>
        static object IsReviewer(
            SEID currentSEID, SEID reviewer)
        {
            return currentSEID.Equals(reviewer);
        }
    }
}
