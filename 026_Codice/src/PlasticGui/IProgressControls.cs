/*
 * Contract for showing and hiding a progress message and for showing notification, error, warning
 * and success messages.
 */
namespace PlasticGui
{
    public interface IProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();

        void ShowNotification(string message);
        void ShowError(string message);
        void ShowWarning(string message);
        void ShowSuccess(string message);
    }
}
