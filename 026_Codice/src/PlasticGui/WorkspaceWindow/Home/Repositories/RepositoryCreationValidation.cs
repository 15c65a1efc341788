/*
 * Checks a new repository's name and server, then checks the server connection and repository
 * existence on a modal background waiter before closing the dialog. A failure at any step is shown
 * through progressControls and leaves the dialog open. On success the server is remembered as
 * recent and as last used.
 */
using Codice.Client.Common;
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;

using PlasticGui.Configuration;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class RepositoryCreationValidation
    {
        /// <summary>
        /// data is a struct copy, so nothing here changes the caller's Result field.
        /// </summary>
        public static void AsyncValidation(
            RepositoryCreationData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string errorMessage;
            // Quick checks run first on the calling thread, so an invalid name never starts the
            // background work.
            if (!InputValidator.IsValidRepositoryName(data.RepName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            // ValidateServer reports problems through the callback; a false result stops here with
            // the error already shown.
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
                /*threadOperationDelegate*/ delegate 
                {
                    // errorMessage is captured, overwritten here and read later by the completion
                    // delegate. If the connection check fails, the existence check is skipped so
                    // the first error is kept.
                    InputValidator.CheckServerConnection(data.ServerName, out errorMessage);
                    if (!string.IsNullOrEmpty(errorMessage))
                        return;
                    InputValidator.CheckRepositoryExists(
                        data.ServerName, data.RepName, out errorMessage);
                },
                /*afterOperationDelegate*/ delegate 
                {
                    progressControls.HideProgress();

                    // An exception takes priority over any error message.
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

                    UpdateLastUsedRepServerPreference(data.ServerName);

                    dialog.CloseDialog();
                });
        }

        static void UpdateLastUsedRepServerPreference(string serverName)
        {
            KnownServers.AddRecent(serverName);

            // The configuration is saved only when the last used server actually changes, while
            // the recent list is updated every time.
            if (PlasticGuiConfig.Get().Configuration.LastUsedRepServer == serverName)
                return;

            PlasticGuiConfig.Get().Configuration.LastUsedRepServer = serverName;
            PlasticGuiConfig.Get().Save();
        }
    }
}
