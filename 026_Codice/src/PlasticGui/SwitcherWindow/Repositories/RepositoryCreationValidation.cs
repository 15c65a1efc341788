/*
 * Validates a new repository's name and server before the creation dialog may close. The quick
 * checks come first (name syntax, then server validation) and report their errors at once. Only
 * after them does a modal waiter check the server connection and whether the repository already
 * exists; errorMessage is shared between its work and completion delegates. On success the server
 * is recorded as recent and as last used, and the dialog closes.
 */
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;
using PlasticGui.Configuration;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public class RepositoryCreationValidation
    {
        public static void AsyncValidation(
            RepositoryCreationData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string errorMessage;
            if (!InputValidator.IsValidRepositoryName(data.RepName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            // ValidateServer reports its own message through the callback; a false return stops
            // validation with that message shown.
            if (!ValidateServerAndCreds.ValidateServer(data.ServerName,
                                                       delegate(string message)
                                                       {
                                                           progressControls.ShowError(message);
                                                       }))
                return;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                delegate
                {
                    // A connection error leaves errorMessage set and skips the existence check, so
                    // the completion delegate shows the connection error.
                    InputValidator.CheckServerConnection(data.ServerName, out errorMessage);
                    if (!string.IsNullOrEmpty(errorMessage))
                        return;

                    InputValidator.CheckRepositoryExists(data.ServerName, data.RepName,
                        out errorMessage);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // errorMessage holds the first failure found by the work delegate; while it is
                    // set the dialog stays open.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        progressControls.ShowError(errorMessage);
                        return;
                    }

                    UpdateLastUsedRepServerPreference(data.ServerName);

                    dialog.CloseDialog();
                });
        }

        static void UpdateLastUsedRepServerPreference(string serverName)
        {
            KnownServers.AddRecent(serverName);

            // The recent list is always updated, but the config is saved only when the last used
            // server actually changes.
            if (PlasticGuiConfig.Get().Configuration.
                LastUsedRepServer == serverName)
                return;

            PlasticGuiConfig.Get().Configuration.LastUsedRepServer =
                serverName;

            PlasticGuiConfig.Get().Save();
        }
    }
}
