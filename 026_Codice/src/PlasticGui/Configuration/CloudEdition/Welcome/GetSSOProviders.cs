/*
 * Fetches the single sign-on providers that a cloud server offers and reports the result through
 * the caller's INotify. Run shows a progress message and has a modal thread waiter make the REST
 * call. Then, in the waiter's completion delegate, it hides the progress and checks, in order, for
 * an exception, a response error, an empty list and a single provider. Only when two or more
 * providers come back are they reordered by SortProviders before Success is called.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common.Threading;

using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

namespace PlasticGui.Configuration.CloudEdition.Welcome
{
    public static class GetSSOProviders
    {
        public static void Run(
            string cloudServer,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.GettingSSOProviders));

            // Written by the operation delegate and read by the completion delegate. It stays null
            // if the request throws, which is why the exception check must come before any use of
            // it.
            SsoProvidersResponse ssoProvidersResponse = null;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    ssoProvidersResponse = restApi.GetSSOProviders(cloudServer);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden before any branch, so every outcome, including an
                    // exception, leaves the progress controls cleared.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (ssoProvidersResponse.Error != null)
                    {
                        notify.Error(ssoProvidersResponse.Error.Message);
                        return;
                    }

                    // An empty list is reported as an error, not as a success with nothing to
                    // choose from.
                    if (ssoProvidersResponse.SSOProviders.Count == 0)
                    {
                        notify.Error(PlasticLocalization.
                            GetString(PlasticLocalization.Name.NoProvidersForOrganization));
                        return;
                    }

                    // A lone provider is passed on as it is, without going through SortProviders.
                    if (ssoProvidersResponse.SSOProviders.Count == 1)
                    {
                        notify.SuccessOneProvider(ssoProvidersResponse.SSOProviders[0],
                            cloudServer);
                        return;
                    }

                    notify.Success(SortProviders(ssoProvidersResponse.SSOProviders),
                        cloudServer);
                });
        }

        /// <summary>
        /// Builds a new list grouped by type in the fixed order SSO, UnityId, Google, Email, and
        /// keeps the original order within each group. A provider whose Type is none of these four
        /// is left out of the result. For example, [Email a, SSO b, Google c, SSO d] becomes [b, d,
        /// c, a]. The input list is only read.
        /// </summary>
        static List<SsoProvider> SortProviders(List<SsoProvider> providers)
        {
            var result = new List<SsoProvider>(providers.Count);

            foreach (SsoProvider item in providers)
            {
                if (item.Type == SsoProvider.KnownType.SSO)
                {
                    result.Add(item);
                }
            }

            foreach (SsoProvider item in providers)
            {
                if (item.Type == SsoProvider.KnownType.UnityId)
                {
                    result.Add(item);
                }
            }

            foreach (SsoProvider item in providers)
            {
                if (item.Type == SsoProvider.KnownType.Google)
                {
                    result.Add(item);
                }
            }

            foreach (SsoProvider item in providers)
            {
                if (item.Type == SsoProvider.KnownType.Email)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// A Run that ends without an exception makes exactly one call on this: Error,
        /// SuccessOneProvider or Success.
        /// </summary>
        public interface INotify
        {
            void Success(List<SsoProvider> ssoProviders, string cloudServer);
            void SuccessOneProvider(SsoProvider ssoProvider, string cloudServer);
            void Error(string message);
        }
    }
}
