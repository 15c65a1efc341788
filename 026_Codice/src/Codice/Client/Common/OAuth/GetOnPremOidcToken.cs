using Codice.CM.Common;

namespace Codice.Client.Common.OAuth
{
    /// <summary>
    /// This class request the OAuth token to an on-premise server when authenticating
    /// against OpenID Connect
    /// </summary>
    public class GetOnPremOidcToken : IGetOauthToken
    {
        /// <summary>
        /// A pending OIDC authentication returns false so the caller can retry. Other exceptions
        /// propagate.
        /// </summary>
        bool IGetOauthToken.TryGetFromState(
            string server, string state, out OauthTokenInfo tokenInfo)
        {
            try
            {
                SEID seid = CmConnection.Get().GetSEIDFromServer(server, state, string.Empty);

                // The SEID data serves as the user and its password as the token.
                tokenInfo = new OauthTokenInfo(seid.Data, seid.Password);

                return true;
            }
            catch (CmOidcStateAuthenticationPendingException)
            {
                tokenInfo = null;
                return false;
            }
        }
    }
}
