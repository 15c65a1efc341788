/*
 * Returns true when IsPlasticLink.Check accepts the text and the text contains "/code-reviews"
 * anywhere in it.
 */
namespace PlasticGui.WorkspaceWindow.CodeReview
{
    public static class IsCodeReviewPlasticLink
    {
        public static bool ForId(string plasticlink)
        {
            return IsPlasticLink.Check(plasticlink)
                && plasticlink.Contains(CODE_REVIEW_TEXT);
        }

        const string CODE_REVIEW_TEXT = "/code-reviews";
    }
}
