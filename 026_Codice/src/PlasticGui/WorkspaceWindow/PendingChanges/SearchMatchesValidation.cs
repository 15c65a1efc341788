/*
 * Validates the search-matches dialog: with no match selected it shows an error and leaves the
 * dialog open, otherwise it closes the dialog.
 */
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class SearchMatchesValidation
    {
        public static void AsyncValidation(
            SearchMatchesData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (data.SelectedChange == null)
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SelectAMatch));
                return;
            }

            dialog.CloseDialog();
        }
    }
}
