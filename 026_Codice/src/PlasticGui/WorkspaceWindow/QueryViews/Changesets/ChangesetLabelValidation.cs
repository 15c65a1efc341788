/*
 * Validates label input before the label dialog closes. The name and the comment are checked
 * synchronously. A modal worker then checks whether the label already exists and, if all xlinks
 * are to be labeled, whether the name is valid in the xlinked repositories. Any non-empty
 * errorMessage is shown, and the dialog stays open.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetLabelValidation
    {
        public static void AsyncValidation(
            ChangesetLabelData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string errorMessage;
            if (!InputValidator.IsValidLabelName(data.LabelName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            if (!InputValidator.IsValidComment(data.Comments, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // When the label already exists, the worker stops and the xlink check is
                    // skipped. The errorMessage it leaves decides the outcome.
                    if (InputValidator.CheckLabelExists(data.RepSpec, data.LabelName, out errorMessage))
                        return;

                    if (!data.LabelAllXlinks)
                        return;

                    // The xlink list is fetched from the changeset tree only when the caller did
                    // not supply one. It is written back into data for later use.
                    if (data.XlinksToLabel == null)
                        data.XlinksToLabel = Plastic.API.GetXLinksInChangesetTree(
                            data.RepSpec, data.ChangesetId);

                    InputValidator.IsLabelValidInXlinkedRepositories(
                        data.XlinksToLabel,
                        data.LabelName,
                        out errorMessage);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        progressControls.ShowError(errorMessage);
                        return;
                    }

                    dialog.CloseDialog();
                });
        }
    }
}
