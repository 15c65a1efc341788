using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;

using Codice.Client.Common;
using CloudWebApi;
using PlasticGui;
using PlasticGui.Configuration.CloudEdition.Welcome;
using PlasticGui.WebApi;
using Xunit;

// The sign-in reads the web API endpoints from the config folder that PLASTIC_HOME names, which the other test classes
// set too: it runs alone.
[CollectionDefinition(nameof(CloudSignInTests), DisableParallelization = true)]
[Collection(nameof(CloudSignInTests))]
public class CloudSignInTests
{
    [Fact]
    public void SignInGetsTheTokenThatListsOnlyItsUsersOrganizations()
    {
        // A fixed folder name: CreateDirectory does nothing if it already exists, so later runs
        // reuse it and overwrite webapi.conf.
        string home = Path.Combine(Path.GetTempPath(), "026_CloudSignInTests");
        Directory.CreateDirectory(home);
        // The earlier value may be null; restoring null in the finally block removes the variable
        // again.
        string previousHome = Environment.GetEnvironmentVariable("PLASTIC_HOME");
        Environment.SetEnvironmentVariable("PLASTIC_HOME", home);

        try
        {
            using (StandInWebApi webApi = new StandInWebApi("alice", "s3cret", "acme", "beta"))
            {
                webApi.Start();
                File.WriteAllText(Path.Combine(home, "webapi.conf"), "cloud;" + webApi.BaseUri);

                IPlasticWebRestApi restApi = new PlasticWebRestApi();
                Notify notify = new Notify();

                // notify is passed twice, once for each interface it implements; after this call
                // it holds the user and token that the lookups below reuse.
                new OAuthSignIn().ForCredentials(restApi, StandInWebApi.PROVIDER, notify, notify,
                    string.Empty, CmConnection.Get(), new UserAtBrowser());
                OAuthSignIn.GetOrganizationsFromAccessToken(restApi, notify, notify,
                    StandInWebApi.PROVIDER, notify.User, notify.AccessToken, OAuthSignIn.Mode.Configure);

                Assert.Equal("alice", notify.User);
                Assert.Equal(new[] { "acme@cloud", "beta@cloud" }, notify.Organizations);

                // Same token, different user: the failure is expected through Cancel, with no
                // exception.
                OAuthSignIn.GetOrganizationsFromAccessToken(restApi, notify, notify,
                    StandInWebApi.PROVIDER, "bob", notify.AccessToken, OAuthSignIn.Mode.Configure);

                Assert.Equal("The user or the access token is not valid.", notify.CancelMessage);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("PLASTIC_HOME", previousHome);
        }
    }

    // Signs in on the page a little after it opens, so the library polls a session that is not signed in yet.
    class UserAtBrowser : OAuthSignIn.IOpenBrowser
    {
        public void TryOpen(string url)
        {
            // TryOpen returns at once; the form is posted from a pool thread 300 ms later, while
            // the sign-in is already polling.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(300);
                using (WebClient client = new WebClient())
                    client.UploadValues(url, new NameValueCollection { { "user", "alice" }, { "password", "s3cret" } });
            });
        }
    }

    class Notify : OAuthSignIn.INotify, IProgressControls
    {
        /// <summary>
        /// Set only by the callbacks below; the test reads them once each sign-in call has
        /// returned.
        /// </summary>
        internal string User, AccessToken, CancelMessage;
        internal List<string> Organizations;

        public void SuccessForCredentials(string email, string accessToken) { User = email; AccessToken = accessToken; }
        public void SuccessForConfigure(List<string> cloudServers, bool canCreateAnOrganization,
            string userName, string accessToken) { Organizations = cloudServers; }
        public void Cancel(string errorMessage) { CancelMessage = errorMessage; }
        public void SuccessForSSO(string cloudServer) { }
        public void SuccessForProfile(string email) { }
        public void SuccessForHomeView(string user) { }

        /// <summary>
        /// The progress callbacks are accepted and do nothing.
        /// </summary>
        public void ShowProgress(string message) { }
        public void HideProgress() { }
        public void ShowNotification(string message) { }
        public void ShowError(string message) { }
        public void ShowWarning(string message) { }
        public void ShowSuccess(string message) { }
    }
}
