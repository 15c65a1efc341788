/*
 * Holds a code review summary as three lists (plain comments, change requests with a status, and
 * questions with answer text) and counts items in them. A change counts as pending when its status
 * is Pending, and a question when its answer text equals the localized pending string. Any item
 * counts as entire-branch when its ChangesetId is -1. The lists are public fields filled by the
 * caller, and every count rescans them on each call.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CodeReview.Summary
{
    public class CommentSummaryData
    {
        /// <summary>
        /// Plain comments count toward IsEmpty and the entire-branch count but never make
        /// HasPendingComments true.
        /// </summary>
        public List<Comment> Comments = new List<Comment>();
        public List<Change> Changes = new List<Change>();
        public List<Question> Questions = new List<Question>();

        public bool IsEmpty()
        {
            return Comments.Count == 0 && Changes.Count == 0 && Questions.Count == 0;
        }

        /// <summary>
        /// Counts changes whose status is Pending and skips Done and Discarded, so statuses
        /// Pending, Done, Pending give 2.
        /// </summary>
        public int GetNumOfPendingChanges()
        {
            int numOfPendingChanges = 0;
            foreach (Change change in Changes)
            {
                if (IsPendingChange(change.ChangeStatus))
                {
                    numOfPendingChanges++;
                }
            }
            return numOfPendingChanges;
        }

        /// <summary>
        /// Counts questions by matching AnswerText against the localized pending string, so the
        /// result depends on the UI language matching the language the answer text was stored in.
        /// </summary>
        public int GetNumOfPendingQuestions()
        {
            int numOfPendingQuestions = 0;
            foreach (Question question in Questions)
            {
                if (IsPendingQuestion(question.AnswerText))
                {
                    numOfPendingQuestions++;
                }
            }
            return numOfPendingQuestions;
        }

        /// <summary>
        /// Counts changes with ChangesetId -1; a change on any real changeset is not counted,
        /// whatever its status.
        /// </summary>
        public int GetEntireBranchChangesCount()
        {
            int entireBranchChangesCount = 0;
            foreach (Change change in Changes)
            {
                if (IsEntireBranchComment(change.ChangesetId))
                {
                    entireBranchChangesCount++;
                }
            }
            return entireBranchChangesCount;
        }

        public int GetEntireBranchQuestionsCount()
        {
            int entireBranchQuestionsCount = 0;
            foreach (Question question in Questions)
            {
                if (IsEntireBranchComment(question.ChangesetId))
                {
                    entireBranchQuestionsCount++;
                }
            }
            return entireBranchQuestionsCount;
        }

        public int GetEntireBranchCommentsCount()
        {
            int entireBranchCommentsCount = 0;
            foreach (Comment comment in Comments)
            {
                if (IsEntireBranchComment(comment.ChangesetId))
                {
                    entireBranchCommentsCount++;
                }
            }
            return entireBranchCommentsCount;
        }

        /// <summary>
        /// Returns false at once when all three lists are empty, then true on the first pending
        /// change, else whether any question is pending; plain comments take no part.
        /// </summary>
        internal bool HasPendingComments()
        {
            if (this.IsEmpty())
                return false;

            if (this.HasPendingChanges())
                return true;

            return this.HasPendingQuestions();
        }

        bool HasPendingChanges()
        {
            foreach (Change change in Changes)
            {
                if (IsPendingChange(change.ChangeStatus))
                    return true;
            }
            return false;
        }

        bool HasPendingQuestions()
        {
            foreach (Question question in Questions)
            {
                if (IsPendingQuestion(question.AnswerText))
                    return true;
            }
            return false;
        }

        static bool IsPendingChange(Change.Status changeStatus)
        {
            return changeStatus == Change.Status.Pending;
        }

        /// <summary>
        /// Compared with ==, which is an exact ordinal match, so a null answer or one differing in
        /// case or whitespace is not pending.
        /// </summary>
        static bool IsPendingQuestion(string answerText)
        {
            return answerText == PlasticLocalization.GetString(PlasticLocalization.Name.ChangeStatusPending);
        }

        /// <summary>
        /// The value -1 marks a comment on the whole branch rather than on one changeset, and
        /// comments, changes and questions all share this test.
        /// </summary>
        static bool IsEntireBranchComment(long changesetId)
        {
            return changesetId == -1;
        }

        /// <summary>
        /// Read-only record of a plain comment, located by repository, item, revision, changeset
        /// and line.
        /// </summary>
        public class Comment
        {
            public readonly RepId RepId;
            public readonly long ItemId;
            public readonly long RevisionId;
            public readonly long ChangesetId;
            public readonly long CommentId;
            public readonly int Line;
            public readonly string CommentText;

            public Comment(
                RepId repId,
                long itemId,
                long revisionId,
                long changesetId,
                long commentId,
                int line,
                string commentText)
            {
                RepId = repId;
                ItemId = itemId;
                RevisionId = revisionId;
                ChangesetId = changesetId;
                CommentId = commentId;
                Line = line;
                CommentText = commentText;
            }
        }

        public class Change
        {
            /// <summary>
            /// Only Pending counts as pending in this class.
            /// </summary>
            public enum Status { Done, Pending, Discarded }

            public readonly RepId RepId;
            public readonly long ItemId;
            public readonly long RevisionId;
            public readonly long ChangesetId;
            public readonly long CommentId;
            public readonly int Line;
            public readonly string ChangeText;
            public readonly long AppliedInChangesetId;
            /// <summary>
            /// Set once in the constructor; the pending counts read it through IsPendingChange.
            /// </summary>
            public readonly Status ChangeStatus;

            public Change(
                RepId repId,
                long itemId,
                long revisionId,
                long changesetId,
                long commentId,
                int line,
                string changeText,
                long appliedInChangesetId,
                Change.Status changeStatus)
            {
                RepId = repId;
                ItemId = itemId;
                RevisionId = revisionId;
                ChangesetId = changesetId;
                CommentId = commentId;
                Line = line;
                ChangeText = changeText;
                AppliedInChangesetId = appliedInChangesetId;
                ChangeStatus = changeStatus;
            }
        }

        /// <summary>
        /// Read-only record of a question; AnswerText is also what IsPendingQuestion compares to
        /// decide whether the question is pending.
        /// </summary>
        public class Question
        {
            public readonly RepId RepId;
            public readonly long ItemId;
            public readonly long RevisionId;
            public readonly long ChangesetId;
            public readonly long CommentId;
            public readonly int Line;
            public readonly string QuestionText;
            public readonly string AnswerText;

            public Question(
                RepId repId,
                long itemId,
                long revisionId,
                long changesetId,
                long commentId,
                int line,
                string questionText,
                string answerText)
            {
                RepId = repId;
                ItemId = itemId;
                RevisionId = revisionId;
                ChangesetId = changesetId;
                CommentId = commentId;
                Line = line;
                QuestionText = questionText;
                AnswerText = answerText;
            }
        }
    }
}
