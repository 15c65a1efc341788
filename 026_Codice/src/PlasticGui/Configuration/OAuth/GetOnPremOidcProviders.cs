/*
 * Asks an on-premises server for its OpenID sign-in details for the given state and returns them
 * as the only entry in the list. new Uri throws if the returned sign-in URL is null or is not a
 * valid absolute URI.
 */
using System;
using System.Collections.Generic;

using Codice;
using Codice.CM.Common;

namespace PlasticGui.Configuration.OAuth
{
    public class GetOnPremOidcProviders : GetOauthProviders.IGetProviders
    {
        public List<GetOauthProviders.AuthInfo> FromServer(string server, Guid state)
        {
            OidcSignInInfo signInInfo = Plastic.API.GetOidcSignInUrl(server, state);
            return new List<GetOauthProviders.AuthInfo>(1) {
                new GetOauthProviders.AuthInfo(
                    GetOauthProviders.AuthInfo.AuthType.OpenID,
                    signInInfo.ProviderName,
                    new Uri(signInInfo.SignInUrl)
                    )
            };
        }
    }
}
