/*
 * Saves one revision's content to a path the caller chooses, on a worker, showing progress with
 * the target file name. An empty path does nothing; progress is hidden on both outcomes and only
 * errors are reported.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.History
{
    public static class SaveRevisionOperation
    {
        public static void SaveRevision(
            RepositorySpec repSpec,
            string path,
            HistoryRevision revision,
            IProgressControls progressControls)
        {
            // Returns before progress is shown, so an empty path leaves nothing to hide.
            if (string.IsNullOrEmpty(path))
                return;

            string message = string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.SavingRevision),
                Path.GetFileName(path));

            progressControls.ShowProgress(message);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Plastic.API.GetRevisionDataToFile(repSpec, revision, path);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception == null)
                        return;

                    ExceptionsHandler.DisplayException(waiter.Exception);
                });
        }
    }
}
