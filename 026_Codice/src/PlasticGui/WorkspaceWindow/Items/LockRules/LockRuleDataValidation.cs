/*
 * Rejects a null or empty rule by showing an error on the progress controls and keeping the dialog
 * open. Any other rule closes the dialog without further checks.
 */
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    public static class LockRuleDataValidation
    {
        public static void AsyncValidation(
            LockRuleData lockRuleData,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (string.IsNullOrEmpty(lockRuleData.Rule))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AddLockRuleEmptyRuleMessage));

                return;
            }

            dialog.CloseDialog();
        }
    }
}
