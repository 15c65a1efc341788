/*
 * Builds the list of sign-in options for a cloud organization. The static builders each create one
 * AuthInfo for a fixed provider. FromServer asks the REST API for the organization's SSO providers
 * and converts each one. Every option except email gets a sign-in URL built from the cloud server,
 * the provider's URL action and the state GUID.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common.WebApi;

using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

namespace PlasticGui.Configuration.OAuth
{
    public class GetCloudSsoProviders : GetOauthProviders.IGetProviders
    {
        public GetCloudSsoProviders(IPlasticWebRestApi restApi)
        {
            mRestApi = restApi;
        }

        /// <summary>
        /// Here the second AuthInfo argument is the URL action constant, whereas BuildProviderInfo
        /// passes the provider's display name in that position.
        /// </summary>
        public static GetOauthProviders.AuthInfo BuildAuthInfoForUnityId(
            string cloudServer, Guid state)
        {
            return new GetOauthProviders.AuthInfo(
                GetOauthProviders.AuthInfo.AuthType.UnityId,
                UNITY_ID_AUTH_URL_ACTION,
                BuildSignInUrl(
                    cloudServer, state.ToString(), UNITY_ID_AUTH_URL_ACTION));
        }

        public static GetOauthProviders.AuthInfo BuildAuthInfoForGoogle(
            string cloudServer, Guid state)
        {
            return new GetOauthProviders.AuthInfo(
                GetOauthProviders.AuthInfo.AuthType.Google,
                GOOGLE_AUTH_URL_ACTION,
                BuildSignInUrl(
                    cloudServer, state.ToString(), GOOGLE_AUTH_URL_ACTION));
        }

        public static GetOauthProviders.AuthInfo BuildAuthInfoForSso(
            string cloudServer, Guid state, string ssoUrlAction)
        {
            return new GetOauthProviders.AuthInfo(
                GetOauthProviders.AuthInfo.AuthType.SSO,
                ssoUrlAction,
                BuildSignInUrl(cloudServer, state.ToString(), ssoUrlAction));
        }

        /// <summary>
        /// Email carries a null URL, as in the email case of BuildProviderInfo.
        /// </summary>
        public static GetOauthProviders.AuthInfo BuildAuthInfoForEmail()
        {
            return new GetOauthProviders.AuthInfo(
                GetOauthProviders.AuthInfo.AuthType.Email,
                EMAIL_AUTH_URL_ACTION,
                null);
        }

        List<GetOauthProviders.AuthInfo> GetOauthProviders.IGetProviders.
            FromServer(string cloudServer, Guid state)
        {
            SsoProvidersResponse result = mRestApi.GetSSOProviders(cloudServer);

            // An API error is rethrown with its message. An empty provider list is also an error,
            // so a successful call returns at least one entry.
            if (result.Error != null)
                throw new Exception(result.Error.Message);

            if (result.SSOProviders.Count == 0)
            {
                throw new Exception(PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoProvidersForOrganization));
            }

            // The state is formatted once and shared by every provider URL in the list.
            string stateStr = state.ToString();

            List<GetOauthProviders.AuthInfo> authInfoList = 
                new List<GetOauthProviders.AuthInfo>(result.SSOProviders.Count);

            foreach (SsoProvider provider in result.SSOProviders)
                authInfoList.Add(BuildProviderInfo(cloudServer, stateStr, provider));
            return authInfoList;
        }

        static GetOauthProviders.AuthInfo BuildProviderInfo(
            string cloudServer, string state, SsoProvider provider)
        {
            // Only email providers get a null URL. An unknown provider type throws
            // NotSupportedException from GetAuthType, which ends the whole FromServer call.
            return new GetOauthProviders.AuthInfo(
                GetAuthType(provider.Type),
                provider.DisplayName,
                provider.Type == SsoProvider.KnownType.Email
                    ? null :
                    BuildSignInUrl(
                        cloudServer, state, provider.UrlAction));
        }

        /// <summary>
        /// SIGNIN_CLOUD_URL has two placeholders; urlAction and state are passed after it, in that
        /// order, to the default web API URIs.
        /// </summary>
        static Uri BuildSignInUrl(
            string cloudServer, string state, string urlAction)
        {
            return PlasticWebApiUris.BuildDefault().GetFullUriForCloudServer(
                cloudServer, SIGNIN_CLOUD_URL, urlAction, state);
        }

        static GetOauthProviders.AuthInfo.AuthType GetAuthType(
            SsoProvider.KnownType type)
        {
            switch (type)
            {
                case SsoProvider.KnownType.Email:
                    return GetOauthProviders.AuthInfo.AuthType.Email;
                case SsoProvider.KnownType.Google:
                    return GetOauthProviders.AuthInfo.AuthType.Google;
                case SsoProvider.KnownType.UnityId:
                    return GetOauthProviders.AuthInfo.AuthType.UnityId;
                case SsoProvider.KnownType.SSO:
                    return GetOauthProviders.AuthInfo.AuthType.SSO;
                default:
                    throw new NotSupportedException(
                        "Not supported provider type " + type);
            }
        }

        /// <summary>
        /// Set once in the constructor and read only by FromServer.
        /// </summary>
        readonly IPlasticWebRestApi mRestApi;

        const string UNITY_ID_AUTH_URL_ACTION = "unityid";
        const string GOOGLE_AUTH_URL_ACTION = "google";
        const string EMAIL_AUTH_URL_ACTION = "email";

        const string SIGNIN_CLOUD_URL = "api/oauth/{0}/authorize/session/{1}";
    }
}
