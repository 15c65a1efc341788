/*
 * Checks the credentials typed into the configuration dialog against the proposed server, and
 * reports the result through the callbacks passed in. Input is first checked on the calling
 * thread, then the buttons are disabled and a ThreadWaiter runs two delegates. The worker delegate
 * resolves the server and working mode. For a cloud server it asks the web API for the user's
 * first organization; otherwise it loads the mode from the server itself. Then it calls
 * CheckCredentials. The after delegate re-enables the UI, reports errors or success, and stores a
 * temporary profile. Both delegates share the captured CredentialsData local.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using CmConnection = Codice.Client.Common.CmConnection;
using PlasticGui.Configuration.CloudEdition;
using PlasticGui.Configuration.TeamEdition;
using Plastic = PlasticGui.Plastic;

namespace PlasticGui.Configuration
{
    public static class ConfigurationCheckCredentialsButtonClickEvent
    {
        /// <summary>
        /// Every UI effect goes through the Action parameters, so the caller decides how each one
        /// is shown. The password check depends on workingMode as passed in, while the mode
        /// actually tested is the one resolved inside the worker.
        /// </summary>
        public static void Click(
            SEIDWorkingMode workingMode,
            string user,
            string password,
            Edition edition,
            ConfigurationDialogUserAssistant userAssistant,
            Action HideValidation,
            Action<string> ShowError,
            Action<string> ShowProgress,
            Action HideProgress,
            Action<string> ShowNotification,
            Action DisableButtons,
            Action EnableButtons,
            Action<SEIDWorkingMode> NotifyWorkingMode,
            Action<bool> NotifyConnectedStatus,
            WebApi.IPlasticWebRestApi restApi,
            CmConnection cmConnection)
        {
            // Clears any earlier validation message first, so a new error does not sit next to a
            // stale one.
            HideValidation();

            // Stops before any background work when the server, user or password fails validation;
            // the failing check has already shown its own error.
            if (!ValidateServerAndCreds.IsValidInput(
                    userAssistant.GetProposedServer(),
                    user,
                    workingMode,
                    password,
                    ShowError))
                return;

            DisableButtons();

            ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckingCredentials));

            // Server starts empty and WorkingMode starts as the dialog's mode; the worker delegate
            // fills both in. Because the anonymous delegates capture this local variable rather
            // than a copy, the after delegate sees what the worker wrote even though
            // CredentialsData is a struct.
            CredentialsData data = new CredentialsData(
                string.Empty, workingMode, user, password);
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Non-cloud servers keep the proposed server name and take their working mode
                    // from the server, through ServerWorkingMode.Load.
                    if (!Plastic.API.IsCloud(userAssistant.GetProposedServer()))
                    {
                        data.WorkingMode = ServerWorkingMode.Load(userAssistant.GetProposedServer());
                        data.Server = userAssistant.GetProposedServer();
                    }
                    else
                    {
                        string serverName = GetFirstCloudServer.GetCloudServer(
                            restApi, data.User, data.Password);

                        // A null name is treated as failure and thrown, so the after delegate
                        // reads it back through waiter.Exception and shows it with ShowError.
                        if (serverName == null)
                        {
                            throw new Exception(
                                PlasticLocalization.GetString(
                                    PlasticLocalization.Name.CouldNotGetOrganizationNameFromCredentials));
                        }

                        // An empty name clears the proposed server and returns without calling
                        // CheckCredentials. The after delegate then shows the
                        // organization-not-found error when the edition is Cloud.
                        if (string.IsNullOrEmpty(serverName))
                        {
                            userAssistant.OnServerChanged(string.Empty);
                            return;
                        }

                        // Cloud organizations are always checked in LDAP mode, against the
                        // organization name returned by the web API.
                        data.WorkingMode = SEIDWorkingMode.LDAPWorkingMode;
                        data.Server = serverName;

                        userAssistant.OnServerChanged(data.Server);
                    }

                    // The credentials set for resolving the cloud organization are cleared in
                    // finally, so they do not stay set when CheckCredentials throws.
                    try
                    {
                        Plastic.API.SetCredsToSolveCloudOrg(data.User, data.Password);
                        Plastic.API.CheckCredentials(data.Server, data.WorkingMode, data.User, data.Password);
                    }
                    finally
                    {
                        Plastic.API.CleanCredsToSolveCloudOrg();
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Runs on both success and failure, so the buttons and the progress indicator
                    // are always restored.
                    EnableButtons();

                    HideProgress();

                    // Reported before the exception check, so the caller learns the resolved mode
                    // even when the check failed.
                    NotifyWorkingMode(data.WorkingMode);

                    if (waiter.Exception != null)
                    {
                        ShowError(waiter.Exception.Message);
                        return;
                    }

                    // Covers the empty-organization case from the worker, where
                    // OnServerChanged(string.Empty) left no proposed server.
                    if (edition == Edition.Cloud &&
                        string.IsNullOrEmpty(userAssistant.GetProposedServer()))
                    {
                        ShowError(PlasticLocalization.GetString(
                            PlasticLocalization.Name.CloudOrgForUserNotFoundError, data.User));
                        return;
                    }

                    NotifyConnectedStatus(true);

                    // The profile is built from the raw user and password parameters but with the
                    // resolved working mode. It is saved only as a temporary profile, and then its
                    // cached credentials are removed.
                    ServerProfile profile = ConfigurationActions.BuildProfile(
                        userAssistant.GetProposedServer(),
                        data.WorkingMode,
                        user,
                        password);

                    if (profile != null)
                    {
                        CmConnection.Get().GetProfileManager().SaveTemporaryProfile(profile);
                        CmConnection.Get().RemoveCredentials(profile);
                    }

                    if (edition == Edition.Cloud)
                        ShowNotification(PlasticLocalization.GetString(
                            PlasticLocalization.Name.CloudCredentialsOK, userAssistant.GetProposedServer()));
                    else
                        ShowNotification(PlasticLocalization.GetString(
                            PlasticLocalization.Name.CredentialsOK));

                });
        }

        /// <summary>
        /// Shared between the two delegates: Server and WorkingMode are resolved by the worker,
        /// while User and Password stay fixed for the whole check.
        /// </summary>
        struct CredentialsData
        {
            internal string Server;
            internal SEIDWorkingMode WorkingMode;

            internal readonly string User;
            internal readonly string Password;

            internal CredentialsData(
                string server,
                SEIDWorkingMode mode,
                string user,
                string password)
            {
                Server = server;
                WorkingMode = mode;
                User = user;
                Password = password;
            }
        }
    }
}
