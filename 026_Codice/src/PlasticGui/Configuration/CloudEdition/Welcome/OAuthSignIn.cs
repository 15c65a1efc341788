/*
 * Signs a user in through an OAuth provider in a browser, then stores and reports the tokens in
 * the way the chosen Mode requires. Each public For* entry creates a fresh session id and calls
 * SignInForProvider. SignInForProvider opens the provider's authorize URL for that session, then
 * polls the server for a token on a modal thread waiter until a token arrives, a request fails, or
 * Cancel stops it. A token is first handed to the CmConnection, then to one mode-specific handler;
 * Configure, and HomeView without a known server, go on to fetch the user's organizations. Cancel
 * and the polling loop share mbStop, guarded by mSyncLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui.Configuration.TeamEdition;
using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;
using PlasticGui.WorkspaceWindow.Home;
using Codice.Utils;

namespace PlasticGui.Configuration.CloudEdition.Welcome
{
    public class OAuthSignIn
    {
        /// <summary>
        /// Chooses which ProcessResponse branch runs once the token arrives, and so what gets saved
        /// and which INotify success method is called.
        /// </summary>
        public enum Mode
        {
            Configure,
            SingleSignOn,
            Profile,
            Credentials,
            HomeView
        }

        /// <summary>
        /// After the browser is opened, a sign-in ends in either one Success method for its mode or
        /// Cancel. An exception shown by ExceptionsHandler calls neither. Cancel receives an empty
        /// message when the user stopped the wait, and the server's message when a request failed.
        /// </summary>
        public interface INotify
        {
            void SuccessForConfigure(
                List<string> cloudServers, bool canCreateAnOrganization,
                string userName, string accessToken);

            void SuccessForSSO(
                string cloudServer);

            void SuccessForProfile(
                string email);

            void SuccessForCredentials(
                string email,
                string accessToken);

            void SuccessForHomeView(
                string user);

            void Cancel(string errorMessage);
        }

        /// <summary>
        /// Separates where tokens are persisted from the flow itself. The For* entries always pass
        /// SaveConfiguration, but SignInForProvider accepts any implementation.
        /// </summary>
        public interface ISaveConfiguration
        {
            void WriteToClientConf(string server, string user, string refreshToken);
            void WriteToTokensConf(string server, string user, string accessToken);
        }

        public interface IOpenBrowser
        {
            void TryOpen(string url);
        }

        /// <summary>
        /// Configure runs without a cloud server, so the cloudServer and proxy arguments are empty
        /// strings. The organizations are looked up after the token arrives.
        /// </summary>
        public void ForConfigure(
            IPlasticWebRestApi restApi, string oAuthProvider,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection)
        {
            SignInForProvider(restApi, oAuthProvider, progressControls, notify,
                Mode.Configure, string.Empty, string.Empty,
                new Browser(), new SaveConfiguration(), Guid.NewGuid().ToString(), cmConnection);
        }

        public void ForSSO(
            IPlasticWebRestApi restApi, string oAuthProvider,
            IProgressControls progressControls,
            INotify notify,
            string cloudServer,
            CmConnection cmConnection)
        {
            SignInForProvider(restApi, oAuthProvider, progressControls, notify,
                Mode.SingleSignOn, cloudServer, string.Empty,
                new Browser(), new SaveConfiguration(), Guid.NewGuid().ToString(), cmConnection);
        }

        public void ForProfile(
            IPlasticWebRestApi restApi, string oAuthProvider,
            IProgressControls progressControls,
            INotify notify,
            string cloudServer,
            CmConnection cmConnection)
        {
            SignInForProvider(restApi, oAuthProvider, progressControls, notify,
                Mode.Profile, cloudServer, string.Empty,
                new Browser(), new SaveConfiguration(), Guid.NewGuid().ToString(), cmConnection);
        }

        /// <summary>
        /// Unlike ForConfigure, ForSSO and ForProfile, this entry takes the browser from the caller
        /// instead of creating a Browser.
        /// </summary>
        public void ForCredentials(
            IPlasticWebRestApi restApi, string oAuthProvider,
            IProgressControls progressControls,
            INotify notify,
            string cloudServer,
            CmConnection cmConnection,
            IOpenBrowser browser)
        {
            SignInForProvider(restApi, oAuthProvider, progressControls, notify,
                Mode.Credentials, cloudServer, string.Empty,
                browser, new SaveConfiguration(), Guid.NewGuid().ToString(), cmConnection);
        }

        /// <summary>
        /// This is the only entry that passes a proxy on; ProcessResponseForHomeView uses it only
        /// when cloudServer is not empty.
        /// </summary>
        public void ForHomeView(
            IPlasticWebRestApi restApi, string oAuthProvider,
            IProgressControls progressControls,
            INotify notify,
            string cloudServer,
            string proxy,
            CmConnection cmConnection,
            IOpenBrowser browser)
        {
            SignInForProvider(restApi, oAuthProvider, progressControls, notify,
                Mode.HomeView, cloudServer, proxy,
                browser, new SaveConfiguration(), Guid.NewGuid().ToString(), cmConnection);
        }

        /// <summary>
        /// Takes the same lock as the polling loop, so the flag change is seen at the loop's next
        /// check under that lock. The loop then stops and the completion delegate reports Cancel
        /// with an empty message.
        /// </summary>
        public void Cancel()
        {
            lock (mSyncLock)
            {
                mbStop = true;
            }
        }

        /// <summary>
        /// The sessionId links the browser authorization to the polling. The same id goes into the
        /// authorize URL and into every GetOAuthToken request. Browser and saveConfiguration are
        /// parameters so that other implementations can be supplied.
        /// </summary>
        public void SignInForProvider(
            IPlasticWebRestApi restApi, string oAuthProvider,
            IProgressControls progressControls,
            INotify notify,
            Mode signInMode,
            string cloudServer,
            string proxy,
            IOpenBrowser browser,
            ISaveConfiguration saveConfiguration,
            string sessionId,
            CmConnection cmConnection)
        {
            // Fills the relative path template with the provider and session id on the given cloud
            // server. For a provider P and session S the path is
            // "api/oauth/P/authorize/session/S".
            Uri signInOAuthUrl = PlasticWebApiUris.BuildDefault().GetFullUriForCloudServer(
                cloudServer, "api/oauth/{0}/authorize/session/{1}",
                oAuthProvider, sessionId);

            browser.TryOpen(signInOAuthUrl.AbsoluteUri);

            // Polling starts right after the browser is asked to open. TryOpen does not wait for
            // the user to finish in the browser.
            WaitForLoginValidation(restApi, sessionId, progressControls,
                notify, signInMode, oAuthProvider, cloudServer, proxy, saveConfiguration, cmConnection);
        }

        /// <summary>
        /// ssoProvider here receives the oAuthProvider value from SignInForProvider and is passed
        /// on only to the HomeView handling.
        /// </summary>
        void WaitForLoginValidation(
            IPlasticWebRestApi restApi,
            string sessionId,
            IProgressControls progressControls,
            INotify notify,
            Mode signInMode,
            string ssoProvider,
            string cloudServer,
            string proxy,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.OAuthSignInCheckMessage));

            // Set on each poll by the operation delegate; the completion delegate reads the last
            // value. It is still null if the first request threw.
            OAuthTokenResponse response = null;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    while (true)
                    {
                        response = restApi.GetOAuthToken(cloudServer, sessionId);

                        // Any answer other than an "InvalidSessionId" error ends the loop: a
                        // token, or another error that the completion delegate reports.
                        // "InvalidSessionId" is treated as still pending, so polling continues.
                        if (response.Error == null ||
                            response.Error.ErrorCode != "InvalidSessionId")
                            return;

                        lock (mSyncLock)
                        {
                            // Checked before each wait, so a Cancel made while a request was in
                            // flight stops the loop before another wait begins.
                            if (mbStop)
                                return;

                            // Monitor.Wait releases the lock for up to CHECK_INTERVAL_MS, which
                            // lets Cancel take it. Wait returns true only if the lock was pulsed,
                            // and then mbStop is checked again. On a timeout the loop makes
                            // another request, and a Cancel made during the wait is caught at the
                            // check above on the next pass.
                            if (Monitor.Wait(mSyncLock, CHECK_INTERVAL_MS) && mbStop)
                                return;
                        }
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // Cancellation is checked first, so a stopped wait reports Cancel even if a
                    // request also failed or a token came back.
                    lock (mSyncLock)
                    {
                        if (mbStop)
                        {
                            notify.Cancel(string.Empty);
                            return;
                        }
                    }

                    // Must come before reading response, because response is null when the first
                    // request threw.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (response.Error != null)
                    {
                        notify.Cancel(response.Error.Message);
                        return;
                    }

                    ProcessResponse(signInMode, response, ssoProvider, cloudServer, proxy,
                        restApi, progressControls, notify, saveConfiguration, cmConnection);
                });
        }

        /// <summary>
        /// Lists the cloud organizations visible to the user, authenticating with the user name and
        /// access token. It uses a non-modal waiter, unlike the polling. Only Configure and
        /// HomeView produce a notification; for any other mode the progress is hidden and nothing
        /// else happens.
        /// </summary>
        public static void GetOrganizationsFromAccessToken(
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify,
            string ssoProvider,
            string user,
            string accessToken,
            Mode mode)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.RetrievingOrgsProgress));

            OrganizationsResponse organizationsResponse = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Sets the token on the shared restApi object before the request, so later
                    // calls made through the same instance use these credentials as well.
                    restApi.SetToken(BuildWebApiToken.FromUserPassword(
                        user, accessToken));

                    organizationsResponse = restApi.GetCloudServers();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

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
                            user, accessToken);
                    }
                    else if (mode == Mode.HomeView)
                    {
                        // HomeView reaches this branch only when no cloud server was known.
                        // UserAccounts chooses a server from the returned list and reports through
                        // SuccessForHomeView. The proxy from ForHomeView is not passed along this
                        // path.
                        UserAccounts.SaveAccountWithFirstAvailableServer(
                            user,
                            accessToken,
                            organizationsResponse.CloudServers,
                            ssoProvider,
                            restApi,
                            progressControls,
                            notify.SuccessForHomeView,
                            SEIDWorkingMode.SSOWorkingMode);
                    }
                });
        }

        /// <summary>
        /// Routes the token to the handler for the mode. Each mode stores something different:
        /// Configure stores the refresh token for "local", SingleSignOn stores both tokens for the
        /// server, Profile stores only the access token, Credentials stores nothing, and HomeView
        /// stores an account.
        /// </summary>
        static void ProcessResponse(
            Mode signInMode,
            OAuthTokenResponse response,
            string ssoProvider,
            string cloudServer,
            string proxy,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection)
        {
            // Runs for every mode before dispatch, so the connection holds the new user and access
            // token even where nothing is written to configuration.
            cmConnection.SetCredsToSolveCloudOrg(response.User, response.AccessToken);

            if (signInMode == Mode.Configure)
            {
                ProcessResponseForConfigure(
                    response,
                    restApi,
                    progressControls,
                    notify,
                    saveConfiguration);
            }
            else if (signInMode == Mode.SingleSignOn)
            {
                ProcessResponseForSingleSignOn(
                    response, cloudServer, notify, saveConfiguration);
            }
            else if (signInMode == Mode.Profile)
            {
                ProcessResponseForProfile(
                    response, cloudServer, notify, saveConfiguration);
            }
            else if (signInMode == Mode.Credentials)
            {
                ProcessResponseForCredentials(response, notify);
            }
            else if (signInMode == Mode.HomeView)
            {
                ProcessResponseForHomeView(
                    response, cloudServer, proxy, ssoProvider, restApi,
                    progressControls, notify);
            }
        }

        static void ProcessResponseForConfigure(
            OAuthTokenResponse response,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify,
            ISaveConfiguration saveConfiguration)
        {
            // The refresh token is written under the fixed server name "local" because no cloud
            // server has been chosen yet in this mode.
            saveConfiguration.WriteToClientConf(
                "local",
                response.User,
                response.RefreshToken);

            // ssoProvider is empty here because only the HomeView path uses it.
            GetOrganizationsFromAccessToken(
                restApi,
                progressControls,
                notify,
                string.Empty,
                response.User,
                response.AccessToken,
                Mode.Configure);
        }

        /// <summary>
        /// Writes the refresh token to the client configuration and the access token to the tokens
        /// configuration, both keyed by the server the caller passed in. Success is reported only
        /// after both writes return.
        /// </summary>
        static void ProcessResponseForSingleSignOn(
            OAuthTokenResponse response,
            string cloudServer,
            INotify notify,
            ISaveConfiguration saveConfiguration)
        {
            saveConfiguration.WriteToClientConf(
                cloudServer,
                response.User,
                response.RefreshToken);

            saveConfiguration.WriteToTokensConf(
                cloudServer,
                response.User,
                response.AccessToken);

            notify.SuccessForSSO(cloudServer);
        }

        /// <summary>
        /// Updates only the stored access token and leaves the client configuration unchanged. The
        /// user name returned by the server is passed as the email argument.
        /// </summary>
        static void ProcessResponseForProfile(
            OAuthTokenResponse response,
            string cloudServer,
            INotify notify,
            ISaveConfiguration saveConfiguration)
        {
            saveConfiguration.WriteToTokensConf(
                cloudServer,
                response.User,
                response.AccessToken);

            notify.SuccessForProfile(response.User);
        }

        /// <summary>
        /// Persists nothing; the caller receives the user and access token and decides what to do
        /// with them.
        /// </summary>
        static void ProcessResponseForCredentials(
            OAuthTokenResponse response,
            INotify notify)
        {
            notify.SuccessForCredentials(
                response.User, response.AccessToken);
        }

        /// <summary>
        /// With a known cloud server, the account is saved directly for that server with the
        /// caller's proxy. Otherwise the organizations are fetched, and one of them is chosen
        /// before saving.
        /// </summary>
        static void ProcessResponseForHomeView(
            OAuthTokenResponse response,
            string cloudServer,
            string proxy,
            string ssoProvider,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify)
        {
            if (!string.IsNullOrEmpty(cloudServer))
            {
                UserAccounts.SaveAccount(
                    cloudServer,
                    SEIDWorkingMode.SSOWorkingMode,
                    response.User,
                    response.AccessToken,
                    notify.SuccessForHomeView,
                    proxy);

                return;
            }
            
            GetOrganizationsFromAccessToken(
                restApi,
                progressControls,
                notify,
                ssoProvider,
                response.User,
                response.AccessToken,
                Mode.HomeView);
        }

        /// <summary>
        /// Default IOpenBrowser used by ForConfigure, ForSSO and ForProfile. The explicit interface
        /// implementation makes TryOpen reachable only through IOpenBrowser.
        /// </summary>
        public class Browser : IOpenBrowser
        {
            void IOpenBrowser.TryOpen(string url)
            {
                OpenBrowser.TryOpen(url);
            }
        }

        /// <summary>
        /// Default ISaveConfiguration passed by every For* entry. The client configuration is
        /// always written in SSO working mode, with the refresh token as its credential.
        /// </summary>
        public class SaveConfiguration : ISaveConfiguration
        {
            void ISaveConfiguration.WriteToTokensConf(
                string server, string user, string accessToken)
            {
                Plastic.API.SaveToken(server, user, accessToken);
            }

            void ISaveConfiguration.WriteToClientConf(
                string server, string user, string refreshToken)
            {
                ConfigurationActions.SaveClientConfig(server,
                    SEIDWorkingMode.SSOWorkingMode, user, refreshToken);
            }
        }

        /// <summary>
        /// Set only by Cancel and read by the polling loop and the completion delegate; every
        /// access holds mSyncLock.
        /// </summary>
        bool mbStop = false;
        /// <summary>
        /// Both the lock for mbStop and the monitor that the polling loop waits on.
        /// </summary>
        object mSyncLock = new object();
        /// <summary>
        /// Longest pause between token requests, in milliseconds, when the server still answers
        /// "InvalidSessionId".
        /// </summary>
        const int CHECK_INTERVAL_MS = 1000;
    }
}
