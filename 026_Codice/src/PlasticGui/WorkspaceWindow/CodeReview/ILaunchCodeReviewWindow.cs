/*
 * Contract that opens a code review window for a workspace, repository, review and the repository
 * object under review.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CodeReview
{
    public interface ILaunchCodeReviewWindow
    {
        void Show(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            RepObjectInfo repObjectInfo);
    }
}
