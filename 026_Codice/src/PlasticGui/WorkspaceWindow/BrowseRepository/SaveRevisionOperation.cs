/*
 * Writes a revision's content to a file on a background waiter while progress is shown. An empty
 * path returns at once without showing progress. When the work finishes, progress is hidden and
 * any exception is shown to the user.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public static class SaveRevisionOperation
    {
        public static void SaveRevision(
            RepositorySpec repSpec,
            string path,
            RevisionInfo revision,
            IProgressControls progressControls)
        {
            if (string.IsNullOrEmpty(path))
                return;

            // The progress text names only the file, not its full path.
            string progressText = string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.SavingRevision),
                Path.GetFileName(path));

            progressControls.ShowProgress(progressText);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // The first delegate does the download in the background. The second runs after it and
            // hides progress in every case, then shows the exception if one was raised.
            waiter.Execute(
                delegate
                {
                    Plastic.API.GetRevisionDataToFile(
                        repSpec, revision, path);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception == null)
                        return;

                    ExceptionsHandler.DisplayException(
                        waiter.Exception);
                });
        }
    }
}
