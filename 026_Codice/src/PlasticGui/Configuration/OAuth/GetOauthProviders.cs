/*
 * Fetches the sign-in providers a server offers and reports them back through INotify. Run shows
 * progress, fetches on a worker through a modal ThreadWaiter, then in the completion delegate
 * hides progress and picks one of three outcomes: an error, a single provider, or a sorted list.
 * The caller supplies both the fetch (IGetProviders) and the reporting (INotify). The server and
 * state Guid pass unchanged to every success callback.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common.WebApi;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Client.Commands;

namespace PlasticGui.Configuration.OAuth
{
    public static class GetOauthProviders
    {
        public class AuthInfo
        {
            public readonly AuthType Type;
            public readonly string ProviderName;
            public readonly Uri SignInUrl;

            public AuthInfo(AuthType type, string providerName, Uri signInUrl)
            {
                Type = type;
                ProviderName = providerName;
                SignInUrl = signInUrl;
            }

            public enum AuthType { Email, UnityId, Google, SSO, OpenID };
        }

        public static void Run(
            string server,
            Guid state,
            IGetProviders getProviders,
            IProgressControls progressControls,
            INotify notify)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.GettingSSOProviders));

            // Assigned only inside the worker delegate and read in the completion delegate, which
            // the waiter runs after the fetch ends.
            List<AuthInfo> authProviders = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    authProviders = getProviders.FromServer(server, state);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // Progress is hidden before this check, so it is hidden on the error path too;
                    // only the exception message is passed on.
                    if (waiter.Exception != null)
                    {
                        notify.Error(waiter.Exception.Message);
                        return;
                    }

                    // A single provider skips sorting and goes to its own callback; zero or
                    // several providers go to Success, and an empty list stays empty.
                    if (authProviders.Count == 1)
                    {
                        notify.SuccessOneProvider(server, state, authProviders[0]);
                        return;
                    }

                    notify.Success(server, state, SortProviders(authProviders));
                });
        }

        /// <summary>
        /// Builds a new list by scanning the input once per type, so providers come out grouped as
        /// OpenID, SSO, UnityId, Google, Email, keeping input order within each group. Example:
        /// [Email a, SSO b, Google c, SSO d] becomes [SSO b, SSO d, Google c, Email a]. The input
        /// list is left unchanged.
        /// </summary>
        static List<AuthInfo> SortProviders(List<AuthInfo> providers)
        {
            List<AuthInfo> sortedProviders = new List<AuthInfo>(providers.Count);
            AuthInfo authInfo;

            // The order of the for each loops below sets the order of the
            // authentication providers

            foreach (AuthInfo providerToSort in providers)
            {
                authInfo = providerToSort;
                if (authInfo.Type == AuthInfo.AuthType.OpenID)
                    sortedProviders.Add(authInfo);
            }

            foreach (AuthInfo providerToSort in providers)
            {
                authInfo = providerToSort;
                if (authInfo.Type == AuthInfo.AuthType.SSO)
                    sortedProviders.Add(authInfo);
            }

            foreach (AuthInfo providerToSort in providers)
            {
                authInfo = providerToSort;
                if (authInfo.Type == AuthInfo.AuthType.UnityId)
                    sortedProviders.Add(authInfo);
            }

            foreach (AuthInfo providerToSort in providers)
            {
                authInfo = providerToSort;
                if (authInfo.Type == AuthInfo.AuthType.Google)
                    sortedProviders.Add(authInfo);
            }

            foreach (AuthInfo providerToSort in providers)
            {
                authInfo = providerToSort;
                if (authInfo.Type == AuthInfo.AuthType.Email)
                    sortedProviders.Add(authInfo);
            }

            return sortedProviders;
        }

        public interface IGetProviders
        {
            List<AuthInfo> FromServer(string server, Guid state);
        }

        public interface INotify
        {
            void Success(string server, Guid state, List<AuthInfo> authProviders);
            void SuccessOneProvider(string server, Guid state, AuthInfo authProvider);
            void Error(string message);
        }
    }
}
