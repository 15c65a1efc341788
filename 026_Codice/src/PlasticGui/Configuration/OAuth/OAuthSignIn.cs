/*
 * Runs a browser-based OAuth sign-in and acts on the token it yields. Each public For* entry point
 * fixes a Mode, a working mode and the collaborators. SignInForProvider then opens the sign-in
 * URL, and WaitForLoginValidation polls on a modal waiter for a token keyed by server and state.
 * When a token arrives, ProcessResponse gives the user and access token to the connection and
 * branches by Mode. Depending on the mode it saves the configuration or token, fetches
 * organizations, or notifies directly. Cancel and the polling loop share mbStop under mSyncLock,
 * and results reach the caller through the INotify callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common;
using Codice.Client.Common.OAuth;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

using Codice.CM.Common;

using PlasticGui.Configuration.TeamEdition;
using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticGui.Configuration.OAuth
{
    public class OAuthSignIn
    {
        /// <summary>
        /// Receives the outcome: one success method per Mode, or Cancel with an empty message when
        /// stopped and with an error message when the wait throws.
        /// </summary>
        public interface INotify
        {
            void SuccessForConfigure(List<string> servers, bool canCreateAnOrganization,
                string userName, string accessToken);
            void SuccessForSSO(string server);
            void SuccessForProfile(string email);
            void SuccessForCredentials(string email, string accessToken);
            void SuccessForHomeView(string user);
            void Cancel(string errorMessage);
        }

        /// <summary>
        /// Lets callers replace how the sign-in URL is opened; ForCredentials and ForHomeView take
        /// one, and the other entry points use Browser.
        /// </summary>
        public interface IOpenBrowser
        {
            void TryOpen(string url);
        }

        /// <summary>
        /// Persistence used by ProcessResponse in the Configure, SingleSignOn and Profile modes
        /// only.
        /// </summary>
        public interface ISaveConfiguration
        {
            void WriteToClientConf(string server, string user);
            void WriteToTokensConf(string server, string user, string accessToken);
        }

        /// <summary>
        /// Selects which ProcessResponse branch runs after a token arrives.
        /// </summary>
        public enum Mode
        {
            Configure,
            SingleSignOn,
            Profile,
            Credentials,
            HomeView
        }

        public class Browser : IOpenBrowser
        {
            void IOpenBrowser.TryOpen(string url)
            {
                Codice.Utils.OpenBrowser.TryOpen(url);
            }
        }

        public class SaveConfiguration : ISaveConfiguration
        {
            void ISaveConfiguration.WriteToTokensConf(string server,
                string user, string accessToken)
            {
                Plastic.API.SaveToken(server, user, accessToken);
            }

            /// <summary>
            /// Always records SSOWorkingMode with an empty password, whatever mode the sign-in
            /// started with.
            /// </summary>
            void ISaveConfiguration.WriteToClientConf(string server, string user)
            {
                ConfigurationActions.SaveClientConfig(
                    server,
                    SEIDWorkingMode.SSOWorkingMode,
                    user,
                    string.Empty);
            }
        }

        /// <summary>
        /// Configure has no server yet, so server, provider and proxy are empty; restApi is needed
        /// to fetch organizations once the token arrives.
        /// </summary>
        public void ForConfigure(
            Uri signInUrl, Guid state,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection,
            IGetOauthToken getToken,
            IPlasticWebRestApi restApi)
        {
            SignInForProvider(
                string.Empty,
                SEIDWorkingMode.NameWorkingMode, //The server is not registered, so NameWorkingMode is used 
                signInUrl,
                state,
                string.Empty,
                string.Empty,
                Mode.Configure,
                progressControls,
                notify,
                new Browser(),
                new SaveConfiguration(),
                cmConnection,
                getToken,
                restApi);
        }

        /// <summary>
        /// restApi is null here, and the SingleSignOn branch never reads it.
        /// </summary>
        public void ForSSO(
            string server,
            Uri signInUrl, Guid state,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection,
            IGetOauthToken getToken)
        {
            SignInForProvider(
                server,
                SEIDWorkingMode.SSOWorkingMode,
                signInUrl,
                state,
                string.Empty,
                string.Empty,
                Mode.SingleSignOn,
                progressControls,
                notify,
                new Browser(),
                new SaveConfiguration(),
                cmConnection,
                getToken,
                null);
        }

        /// <summary>
        /// On success only the token store is written; restApi is not needed and is null.
        /// </summary>
        public void ForProfile(
            string server,
            SEIDWorkingMode workingMode,
            Uri signInUrl, Guid state,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection,
            IGetOauthToken getToken)
        {
            SignInForProvider(
                server,
                workingMode,
                signInUrl,
                state,
                string.Empty,
                string.Empty,
                Mode.Profile,
                progressControls,
                notify,
                new Browser(),
                new SaveConfiguration(),
                cmConnection,
                getToken,
                null);
        }

        /// <summary>
        /// Uses the caller's browser opener, and the token goes back through SuccessForCredentials
        /// without being saved anywhere.
        /// </summary>
        public void ForCredentials(
            string server,
            SEIDWorkingMode workingMode,
            Uri signInUrl, Guid state,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection,
            IOpenBrowser browser,
            IGetOauthToken getToken)
        {
            SignInForProvider(
                server,
                workingMode,
                signInUrl,
                state,
                string.Empty,
                string.Empty,
                Mode.Credentials,
                progressControls,
                notify,
                browser,
                new SaveConfiguration(),
                cmConnection,
                getToken,
                null);
        }

        /// <summary>
        /// The only entry point that passes a provider URL action and a proxy; both are used only
        /// in the HomeView branch.
        /// </summary>
        public void ForHomeView(
            string server,
            SEIDWorkingMode workingMode,
            Uri signInUrl, Guid state,
            string authProviderUrlAction,
            string proxy,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection,
            IOpenBrowser browser,
            IGetOauthToken getToken,
            IPlasticWebRestApi restApi)
        {
            SignInForProvider(
                server,
                workingMode,
                signInUrl,
                state,
                authProviderUrlAction,
                proxy,
                Mode.HomeView,
                progressControls,
                notify,
                browser,
                new SaveConfiguration(),
                cmConnection,
                getToken,
                restApi);
        }

        /// <summary>
        /// Only sets the flag and does not pulse mSyncLock. The polling loop therefore notices it
        /// after its current wait times out, within about one CHECK_INTERVAL_MS.
        /// </summary>
        public void Cancel()
        {
            lock (mSyncLock)
            {
                mbStop = true;
            }
        }

        /// <summary>
        /// Open the system default browser with the signInUrl and checks to obtain
        /// the access token.
        /// </summary>
        public void SignInForProvider(
            string server,
            SEIDWorkingMode workingMode,
            Uri signInUrl,
            Guid state,
            string oauthProvider,
            string proxy,
            Mode signInMode,
            IProgressControls progressControls,
            INotify notify,
            IOpenBrowser browser,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection,
            IGetOauthToken getToken,
            IPlasticWebRestApi restApi)
        {
            browser.TryOpen(signInUrl.AbsoluteUri);

            WaitForLoginValidation(
                server,
                workingMode,
                state,
                oauthProvider,
                proxy,
                signInMode,
                progressControls,
                notify,
                saveConfiguration,
                cmConnection,
                getToken,
                restApi);
        }

        void WaitForLoginValidation(
            string server,
            SEIDWorkingMode workingMode,
            Guid state,
            string authProviderUrlAction,
            string proxy,
            Mode signInMode,
            IProgressControls progressControls,
            INotify notify,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection,
            IGetOauthToken getToken,
            IPlasticWebRestApi restApi)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OAuthSignInCheckMessage));

            // Filled by the background loop and read by the completion delegate; it stays null if
            // the loop stops without a token.
            OauthTokenInfo tokenInfo = null;

            // The state is formatted once and reused on every poll.
            string stateStr = state.ToString();

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                delegate
                {
                    // Polls until TryGetFromState succeeds or Cancel sets mbStop. An exception
                    // thrown here ends the loop and reaches the completion delegate as
                    // waiter.Exception.
                    while (true)
                    {
                        // The token check runs before the stop check, so inside the loop an
                        // available token wins over a pending Cancel.
                        if (getToken.TryGetFromState(
                            server, stateStr, out tokenInfo))
                            return;

                        lock (mSyncLock)
                        {
                            if (mbStop)
                                return;

                            // Monitor.Wait releases mSyncLock for up to CHECK_INTERVAL_MS (1000
                            // ms) so Cancel can take the lock. It returns false on timeout, and
                            // the loop then checks for the token again.
                            if (Monitor.Wait(mSyncLock, CHECK_INTERVAL_MS))
                            {
                                if (mbStop)
                                    return;
                            }
                        }
                    }
                },
                delegate
                {
                    // Progress is hidden before any branch, so every outcome, cancellation
                    // included, clears it.
                    progressControls.HideProgress();

                    lock (mSyncLock)
                    {
                        // Checked before the exception and the token. A Cancel that lands after
                        // the token was found still reports cancellation, with an empty message.
                        if (mbStop)
                        {
                            notify.Cancel(string.Empty);
                            return;
                        }
                    }

                    if (waiter.Exception != null)
                    {
                        notify.Cancel(waiter.Exception.Message);
                        return;
                    }

                    // Reached only when the loop returned with a token and neither a Cancel nor an
                    // exception occurred.
                    ProcessResponse(
                        server,
                        authProviderUrlAction,
                        tokenInfo,
                        workingMode,
                        proxy,
                        signInMode,
                        progressControls,
                        notify,
                        saveConfiguration,
                        cmConnection,
                        restApi);
                });
        }

        /// <summary>
        /// Looks up the cloud organizations reachable with a user and access token and hands them
        /// on according to mode. Only Configure and HomeView act on the result; with any other mode
        /// the call just shows and hides progress.
        /// </summary>
        public static void GetOrganizationsFromAccessToken(
            string authProviderUrlAction,
            string user,
            string accessToken,
            Mode mode,
            IProgressControls progressControls,
            INotify notify,
            IPlasticWebRestApi restApi)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RetrievingOrgsProgress));

            OrganizationsResponse organizationsResponse = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // The access token is sent as the password of a user/password web API token.
                    restApi.SetToken(
                        BuildWebApiToken.FromUserPassword(user, accessToken));

                    organizationsResponse = restApi.GetCloudServers();
                },
                delegate
                {
                    progressControls.HideProgress();

                    // An exception is shown through ExceptionsHandler and no INotify callback
                    // runs; an API error goes to Cancel instead.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (organizationsResponse.Error != null)
                    {
                        notify.Cancel(organizationsResponse.Error.Message);
                        return;
                    }

                    if (mode == Mode.Configure)
                    {
                        notify.SuccessForConfigure(
                            organizationsResponse.CloudServers,
                            organizationsResponse.CanCreateAnOrganization,
                            user,
                            accessToken);
                        return;
                    }

                    if (mode == Mode.HomeView)
                    {
                        // The account is saved with SSOWorkingMode and the organization list, with
                        // SuccessForHomeView as the callback, whatever working mode the sign-in
                        // started with.
                        UserAccounts.SaveAccountWithFirstAvailableServer(
                            user,
                            accessToken,
                            organizationsResponse.CloudServers,
                            authProviderUrlAction,
                            restApi,
                            progressControls,
                            notify.SuccessForHomeView,
                            SEIDWorkingMode.SSOWorkingMode);
                    }
                });
        }

        /// <summary>
        /// Every mode first hands the user and access token to cmConnection. Each of the five Mode
        /// values then has exactly one branch, and the checks are exclusive, so their order does
        /// not matter.
        /// </summary>
        static void ProcessResponse(
            string server,
            string authProvider,
            OauthTokenInfo tokenInfo,
            SEIDWorkingMode workingMode,
            string proxy,
            Mode signInMode,
            IProgressControls progressControls,
            INotify notify,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection,
            IPlasticWebRestApi restApi)
        {
            cmConnection.SetCredsToSolveCloudOrg(
                tokenInfo.User, tokenInfo.AccessToken);

            if (signInMode == Mode.Configure)
            {
                ProcessResponseForConfigure(
                    tokenInfo,
                    progressControls,
                    notify,
                    saveConfiguration,
                    restApi);
                return;
            }

            if (signInMode == Mode.SingleSignOn)
            {
                ProcessResponseForSingleSignOn(server, tokenInfo, notify, saveConfiguration);
                return;
            }

            if (signInMode == Mode.Profile)
            {
                ProcessResponseForProfile(server, tokenInfo, notify, saveConfiguration);
                return;
            }

            if (signInMode == Mode.Credentials)
            {
                ProcessResponseForCredentials(tokenInfo, notify);
                return;
            }

            // No else follows; this check covers the last Mode value.
            if (signInMode == Mode.HomeView)
                ProcessResponseForHomeView(
                    server,
                    authProvider,
                    tokenInfo,
                    workingMode,
                    proxy,
                    progressControls,
                    notify,
                    restApi);
        }

        /// <summary>
        /// The user is saved under the "local" server before organizations are fetched, so the
        /// client configuration is written even if the later lookup fails.
        /// </summary>
        static void ProcessResponseForConfigure(
            OauthTokenInfo tokenInfo,
            IProgressControls progressControls,
            INotify notify,
            ISaveConfiguration saveConfiguration,
            IPlasticWebRestApi restApi)
        {
            // Save values in client.conf
            saveConfiguration.WriteToClientConf(
                "local",
                tokenInfo.User);

            // Get organizations
            GetOrganizationsFromAccessToken(
                string.Empty,
                tokenInfo.User,
                tokenInfo.AccessToken,
                Mode.Configure,
                progressControls,
                notify,
                restApi);
        }

        /// <summary>
        /// The client configuration is written before the token, and SuccessForSSO runs only after
        /// both writes return.
        /// </summary>
        static void ProcessResponseForSingleSignOn(
            string server, 
            OauthTokenInfo tokenInfo, 
            INotify notify,
            ISaveConfiguration saveConfiguration)
        {
            saveConfiguration.WriteToClientConf(server, tokenInfo.User);
            saveConfiguration.WriteToTokensConf(
                server, tokenInfo.User, tokenInfo.AccessToken);
            notify.SuccessForSSO(server);
        }

        /// <summary>
        /// Profile stores only the token, under the given server, then reports the user as the
        /// email.
        /// </summary>
        static void ProcessResponseForProfile(
            string server,
            OauthTokenInfo tokenInfo, 
            INotify notify,
            ISaveConfiguration saveConfiguration)
        {
            // Save values in tokens.conf
            saveConfiguration.WriteToTokensConf(
                server,
                tokenInfo.User,
                tokenInfo.AccessToken);

            notify.SuccessForProfile(tokenInfo.User);
        }

        /// <summary>
        /// Nothing is saved; the caller receives the user and token directly.
        /// </summary>
        static void ProcessResponseForCredentials(
            OauthTokenInfo tokenInfo, 
            INotify notify)
        {
            notify.SuccessForCredentials(
                 tokenInfo.User,
                 tokenInfo.AccessToken);
        }

        static void ProcessResponseForHomeView(
            string server,
            string authProviderUrlAction,
            OauthTokenInfo tokenInfo,
            SEIDWorkingMode workingMode,
            string proxy,
            IProgressControls progressControls,
            INotify notify,
            IPlasticWebRestApi restApi)
        {
            // With a known server, the account is saved directly using the sign-in's working mode
            // and proxy. With an empty server, the organizations are looked up first.
            if (!string.IsNullOrEmpty(server))
            {
                UserAccounts.SaveAccount(
                    server,
                    workingMode,
                    tokenInfo.User,
                    tokenInfo.AccessToken,
                    notify.SuccessForHomeView,
                    proxy);
                return;
            }

             GetOrganizationsFromAccessToken(
                 authProviderUrlAction,
                 tokenInfo.User,
                 tokenInfo.AccessToken,
                 Mode.HomeView,
                 progressControls,
                 notify,
                 restApi);
        }

        /// <summary>
        /// Set by Cancel and read by the loop and the completion delegate, always under mSyncLock.
        /// Nothing resets it, so an instance stays stopped after Cancel.
        /// </summary>
        bool mbStop = false;
        /// <summary>
        /// Guards mbStop and is the monitor the polling loop waits on.
        /// </summary>
        object mSyncLock = new object();

        /// <summary>
        /// Delay between token checks while waiting for the sign-in to complete.
        /// </summary>
        const int CHECK_INTERVAL_MS = 1000;
    }
}
