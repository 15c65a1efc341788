/*
 * Contract with a single call that closes a dialog.
 */
namespace PlasticGui
{
    public interface IPlasticDialogCloser
    {
        void CloseDialog();
    }
}
