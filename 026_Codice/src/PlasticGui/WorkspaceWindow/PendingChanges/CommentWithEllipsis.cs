/*
 * Shortens a comment for display. It trims surrounding whitespace and returns the text as is when
 * it fits in 100 characters; otherwise it keeps a head and a tail joined by an ellipsis. A null
 * comment throws on Trim.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class CommentWithEllipsis
    {
        /// <summary>
        /// Return the first and last parts of the comment formatted as:
        /// "[first_47_chars]...[last_47_chars]"
        /// </summary>
        public static string Get(string comment)
        {
            var trimmed = comment.Trim();

            // A trimmed comment of exactly 100 characters is still returned whole.
            if (trimmed.Length <= COMMENT_VISIBLE_LENGTH)
                return trimmed;

            return EllipsisString(trimmed);
        }

        static string EllipsisString(string fullComment)
        {
            // charsToGet is 100 / 2 - 3 = 47, so the output is 47 + 3 + 47 = 97 characters. For
            // example, a 150-character comment keeps indexes 0–46 and 103–149.
            int charsToGet = (COMMENT_VISIBLE_LENGTH / 2) - ELLIPSIS.Length;

            System.Text.StringBuilder result = new System.Text.StringBuilder(COMMENT_VISIBLE_LENGTH);
            result.Append(fullComment.Substring(0, charsToGet));
            result.Append(ELLIPSIS);
            result.Append(fullComment.Substring(fullComment.Length - charsToGet));
            return result.ToString();
        }

        const int COMMENT_VISIBLE_LENGTH = 100;
        const string ELLIPSIS = "...";
    }
}
