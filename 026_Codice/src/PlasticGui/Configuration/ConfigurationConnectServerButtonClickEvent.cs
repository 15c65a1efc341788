/*
 * Connects to the server typed in the configuration dialog by loading its working mode on a
 * background ThreadWaiter, then reports the result through the caller's callbacks. The server is
 * validated first, and the buttons are disabled until the after delegate runs. On success the
 * after delegate announces the mode, updates the password entries for it, and notifies the caller
 * of the mode and the connected state.
 */
using System;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.Common.Threading;

namespace PlasticGui.Configuration
{
    public static class ConfigurationConnectServerButtonClickEvent
    {
        public static void Click(
            string server,
            Action HideValidation,
            Action<string> ShowError,
            Action<string> ShowProgress,
            Action HideProgress,
            Action<string> ShowNotification,
            Action DisableButtons,
            Action EnableButtons,
            Action<SEIDWorkingMode> UpdatePasswordEntries,
            Action<SEIDWorkingMode> NotifyWorkingMode,
            Action<bool> NotifyConnectedStatus)
        {
            HideValidation();

            if (!ValidateServerAndCreds.ValidateServer(server, ShowError))
                return;

            DisableButtons();

            ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Connecting));
            // Starts as LDAP only as an initial value; the captured local is overwritten by the
            // worker, and the after delegate does not read it on failure.
            SEIDWorkingMode mode = SEIDWorkingMode.LDAPWorkingMode;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mode = ServerWorkingMode.Load(server);
                },
                /*afterOperationDelegate*/ delegate
                {
                    EnableButtons();
                    HideProgress();

                    // On failure the method returns before any notification, so
                    // UpdatePasswordEntries and NotifyConnectedStatus run only after a successful
                    // load.
                    if (waiter.Exception != null)
                    {
                        ShowError(Localization.GetCorrectExceptionMessage(
                            waiter.Exception.Message));
                        return;
                    }

                    ShowNotification(string.Format(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.Connected),
                        mode.GetWorkingMode()));

                    UpdatePasswordEntries(mode);

                    NotifyWorkingMode(mode);
                    NotifyConnectedStatus(true);
                });
        }
    }
}
