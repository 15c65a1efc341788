// The plug-in's cloud sign-in, run against the web API stand-in of stubs/CloudWebApi: the web API endpoints file in
// the config folder points the library at it. The user names an organisation, the library asks for its sign-in
// providers, opens the provider's sign-in page through the plug-in's browser and polls for the session's token, then
// lists the user's organisations with that token; a token presented for another user is refused.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;

using Codice.Client.Common;
using Codice.Utils;
using CloudWebApi;
using PlasticGui;
using PlasticGui.Configuration.CloudEdition.Welcome;
using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

static class CloudSignIn
{
    internal static void Run()
    {
        using (StandInWebApi webApi = new StandInWebApi("alice@example.com", "s3cret", "acme", "beta"))
        {
            webApi.Start();
            File.WriteAllText(ConfigFileLocation.GetConfigFilePath("webapi.conf"), "cloud;" + webApi.BaseUri);
            Console.WriteLine($"web API: {webApi.BaseUri}");

            IPlasticWebRestApi restApi = new PlasticWebRestApi();
            Notify notify = new Notify();
            Progress progress = new Progress();

            // Results come back only through notify: Success or SuccessOneProvider sets Provider,
            // while Error only prints. A Provider still null afterwards ends the run.
            GetSSOProviders.Run("acme@cloud", restApi, progress, notify);
            if (notify.Provider == null)
                return;

            // The library opens the provider page through Browser and polls for the token while
            // Browser's thread submits the form. SuccessForCredentials stores the user and token;
            // if it is never called, AccessToken stays null and the run stops.
            new OAuthSignIn().ForCredentials(restApi, notify.Provider.UrlAction, progress, notify,
                "acme@cloud", CmConnection.Get(), new Browser("alice@example.com", "s3cret"));
            if (notify.AccessToken == null)
                return;

            // The first request presents the token for the user it was issued to; the second
            // presents the same token as a different user.
            OAuthSignIn.GetOrganizationsFromAccessToken(restApi, progress, notify,
                notify.Provider.UrlAction, notify.User, notify.AccessToken, OAuthSignIn.Mode.Configure);

            OAuthSignIn.GetOrganizationsFromAccessToken(restApi, progress, notify,
                notify.Provider.UrlAction, "bob@example.com", notify.AccessToken, OAuthSignIn.Mode.Configure);
        }
    }

    // The browser and the user at it: the page opens on its own, the user fills the form in and sends it.
    class Browser : OAuthSignIn.IOpenBrowser
    {
        internal Browser(string user, string password)
        {
            mUser = user;
            mPassword = password;
        }

        void OAuthSignIn.IOpenBrowser.TryOpen(string url)
        {
            // The work runs on its own thread, so TryOpen returns at once and the caller can poll
            // meanwhile. IsBackground keeps the thread from holding the process open.
            Thread thread = new Thread(() =>
            {
                using (WebClient client = new WebClient())
                {
                    Console.WriteLine($"browser opens {url}: {GetTitle(client.DownloadString(url))}");
                    // The form is posted about 1.5 seconds after the page is read, as a user
                    // reading it first would.
                    Thread.Sleep(1500);
                    // UploadValues posts user and password form-encoded to the same URL. The reply
                    // bytes are decoded as UTF-8 before its title is taken.
                    byte[] answer = client.UploadValues(url, new NameValueCollection
                    {
                        { "user", mUser },
                        { "password", mPassword }
                    });
                    Console.WriteLine($"browser sends the form: {GetTitle(System.Text.Encoding.UTF8.GetString(answer))}");
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Returns the text between the first "&lt;title&gt;" and the first "&lt;/title&gt;". For
        /// "&lt;title&gt;Sign in&lt;/title&gt;": start is 0 + 7 = 7, the closing tag is at 14, and
        /// Substring(7, 7) gives "Sign in".
        /// </summary>
        static string GetTitle(string page)
        {
            int start = page.IndexOf("<title>") + "<title>".Length;
            return page.Substring(start, page.IndexOf("</title>") - start);
        }

        readonly string mUser;
        readonly string mPassword;
    }

    /// <summary>
    /// Run reads Provider, User and AccessToken between its steps, so the fields carry each step's
    /// result into the next.
    /// </summary>
    class Notify : OAuthSignIn.INotify, GetSSOProviders.INotify
    {
        internal SsoProvider Provider;
        internal string User;
        internal string AccessToken;

        public void Success(List<SsoProvider> ssoProviders, string cloudServer)
        {
            // With several providers, the first in the list is the one used.
            Provider = ssoProviders[0];
            Console.WriteLine($"{cloudServer} signs in through {ssoProviders.Count} providers, first {Provider.DisplayName}");
        }

        public void SuccessOneProvider(SsoProvider ssoProvider, string cloudServer)
        {
            Provider = ssoProvider;
            Console.WriteLine($"{cloudServer} signs in through {ssoProvider.DisplayName} ({ssoProvider.UrlAction})");
        }

        public void Error(string message)
        {
            Console.WriteLine($"sign-in providers: {message}");
        }

        public void SuccessForCredentials(string email, string accessToken)
        {
            User = email;
            AccessToken = accessToken;
            Console.WriteLine($"signed in as {email}, access token of {accessToken.Length} characters");
        }

        public void SuccessForConfigure(List<string> cloudServers, bool canCreateAnOrganization,
            string userName, string accessToken)
        {
            Console.WriteLine($"organisations of {userName}: {string.Join(", ", cloudServers)}");
        }

        public void Cancel(string errorMessage)
        {
            Console.WriteLine($"cancelled: {errorMessage}");
        }

        /// <summary>
        /// These callbacks belong to the interfaces but take no action in this flow.
        /// </summary>
        public void SuccessForSSO(string cloudServer) { }
        public void SuccessForProfile(string email) { }
        public void SuccessForHomeView(string user) { }
    }

    /// <summary>
    /// Only progress and error messages are printed; every other notice is dropped.
    /// </summary>
    class Progress : IProgressControls
    {
        public void ShowProgress(string message) { Console.WriteLine($"progress: {message}"); }
        public void HideProgress() { }
        public void ShowNotification(string message) { }
        public void ShowError(string message) { Console.WriteLine($"error: {message}"); }
        public void ShowWarning(string message) { }
        public void ShowSuccess(string message) { }
    }
}
