/*
 * Checks a proposed changelist name and then either shows an error through the progress controls
 * or closes the dialog, so the dialog stays open whenever an error is shown.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistCreationValidation
    {
        public static void Validation(
            WorkspaceInfo wkInfo,
            string name,
            bool checkForExistingChangelist,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string error;

            if (!InputValidator.IsValidChangelistName(name, out error))
            {
                progressControls.ShowError(error);
                return;
            }

            // When the existence check is skipped, a name that passes the format check closes the
            // dialog at once.
            if (!checkForExistingChangelist)
            {
                dialog.CloseDialog();
                return;
            }

            // A true result here means the name is already taken, so the error is shown instead of
            // closing.
            if (InputValidator.CheckChangelistExists(wkInfo, name, out error))
            {
                progressControls.ShowError(error);
                return;
            }

            dialog.CloseDialog();
        }
    }
}
