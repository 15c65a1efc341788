/*
 * Flattens a comment to one line: \n becomes a space, \r is dropped, null gives empty.
 */
namespace PlasticGui
{
    public static class CommentFormatter
    {
        public static string GetFormattedComment(string comment)
        {
            if (string.IsNullOrEmpty(comment))
                return string.Empty;

            return comment.Replace('\n', ' ').Replace("\r", "");
        }
    }
}
