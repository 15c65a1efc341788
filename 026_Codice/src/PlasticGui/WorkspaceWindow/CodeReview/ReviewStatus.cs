/*
 * Review states: under review, reviewed, or rework required; UnderReview is the default.
 */
namespace PlasticGui.WorkspaceWindow.CodeReview
{
    public enum ReviewStatus
    {
        UnderReview,
        Reviewed,
        ReworkRequired
    }
}
