/*
 * Flattens code review comments into a display list with an indent level for each entry. Comments
 * whose parent id is below 1 are roots: they keep their input order and get indent 0. All other
 * comments are grouped by parent id and sorted oldest first. Each root is then walked
 * breadth-first, and each parent's replies are inserted into the list right after that parent.
 * Comments whose parent never appears are not output.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CodeReview.Comments
{
    public class CodeReviewCommentIndented
    {
        public readonly int Indent;
        public readonly CodeReviewCommentInfo Comment;

        public CodeReviewCommentIndented(
            CodeReviewCommentInfo comment, int indent)
        {
            Indent = indent;
            Comment = comment;
        }
    }

    public static class CodeReviewCommentsIndentation
    {
        public static List<CodeReviewCommentIndented> Build(
            List<CodeReviewCommentInfo> comments)
        {
            List<CodeReviewCommentInfo> rootComments;

            // The returned cache maps each parent id to its sorted replies. Roots are returned
            // separately through rootComments.
            Dictionary<long, List<CodeReviewCommentInfo>> parentCache =
                BuildParentCache(comments, out rootComments);

            List<CodeReviewCommentIndented> result = new
                List<CodeReviewCommentIndented>();

            foreach (CodeReviewCommentInfo rootComment in rootComments)
            {
                IndentReplies(
                    rootComment, parentCache, result);
            }

            return result;
        }

        static Dictionary<long, List<CodeReviewCommentInfo>> BuildParentCache(
            List<CodeReviewCommentInfo> comments,
            out List<CodeReviewCommentInfo> rootComments)
        {
            rootComments = new List<CodeReviewCommentInfo>();
            Dictionary<long, List<CodeReviewCommentInfo>> result = new
                Dictionary<long, List<CodeReviewCommentInfo>>();

            List<CodeReviewCommentInfo> children;
            foreach (CodeReviewCommentInfo comment in comments)
            {
                // Parent ids of 0 or below mark a comment as a root.
                if (comment.ParentCommentId < 1)
                {
                    rootComments.Add(comment);
                    continue;
                }

                if (!result.TryGetValue(comment.ParentCommentId, out children))
                {
                    children = new List<CodeReviewCommentInfo>();
                    result.Add(comment.ParentCommentId, children);
                }

                children.Add(comment);
            }

            CodeReviewCommentDateComparer comparer =
                new CodeReviewCommentDateComparer();

            // Each reply group is sorted once by UTC timestamp, oldest first, before any
            // indentation is done.
            foreach (var children2 in result.Values)
            {
                children2.Sort(comparer);
            }

            return result;
        }

        static void IndentReplies(
            CodeReviewCommentInfo rootComment,
            Dictionary<long, List<CodeReviewCommentInfo>> parentCache,
            List<CodeReviewCommentIndented> result)
        {
            CodeReviewCommentIndented current =
                new CodeReviewCommentIndented(rootComment, 0);

            result.Add(current);

            Queue<CodeReviewCommentIndented> parents =
                new Queue<CodeReviewCommentIndented>();

            parents.Enqueue(current);

            while (parents.Count > 0)
            {
                current = parents.Dequeue();

                List<CodeReviewCommentInfo> replies;
                if (!parentCache.TryGetValue(current.Comment.Id, out replies))
                    continue;

                // IndexOf matches this exact entry object, so replies are inserted directly after
                // their parent, wherever earlier insertions have moved it.
                int index = result.IndexOf(current);
                CodeReviewCommentIndented indented;
                // A lone reply keeps its parent's indent.
                if (replies.Count == 1)
                {
                    indented =
                        new CodeReviewCommentIndented(replies[0], current.Indent);
                    result.Insert(++index, indented);

                    // Only replies that have their own replies are queued, so the walk visits no
                    // leaves.
                    if (parentCache.ContainsKey(indented.Comment.Id))
                        parents.Enqueue(indented);

                    continue;
                }

                // Inserting from the last reply to the first at the same position leaves them
                // oldest first. The i-th reply gets the parent's indent plus i. For example,
                // replies A then B to a root at indent 0 become A at 0 and B at 1. Replies to A
                // are inserted later, directly after A and before B.
                for (int i = replies.Count - 1; i >= 0; i--)
                {
                    indented = new CodeReviewCommentIndented(
                        replies[i], current.Indent + i);
                    result.Insert(index + 1, indented);

                    if (parentCache.ContainsKey(indented.Comment.Id))
                        parents.Enqueue(indented);
                }
            }
        }

        /// <summary>
        /// Orders comments by UTC timestamp, earliest first.
        /// </summary>
        class CodeReviewCommentDateComparer : IComparer<CodeReviewCommentInfo>
        {
            int IComparer<CodeReviewCommentInfo>.Compare(
                CodeReviewCommentInfo x, CodeReviewCommentInfo y)
            {
                return DateTime.Compare(x.UtcTimeStamp, y.UtcTimeStamp);
            }
        }
    }
}
