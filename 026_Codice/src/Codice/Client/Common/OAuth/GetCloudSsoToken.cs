using System;

using PlasticGui.WebApi;

namespace Codice.Client.Common.OAuth
{
    /// <summary>
    /// This class is used to request the OAuth token to any Plastic SCM Cloud. We can use it
    /// anywhere, including Gluon, Plastic and even the extensions.
    /// It will request the token to the cloud.
    /// </summary>
    public class GetCloudSsoToken : IGetOauthToken
    {
        public GetCloudSsoToken(IPlasticWebRestApi restApi)
        {
            mRestApi = restApi;
        }

        /// <summary>
        /// Returns false while the session is still pending (InvalidSessionId), so the caller can
        /// poll again. Any other error throws with the server message.
        /// </summary>
        bool IGetOauthToken.TryGetFromState(
            string cloudServer, string state, out OauthTokenInfo tokenInfo)
        {
            var response = mRestApi.GetOAuthToken(cloudServer, state);

            if (response.Error == null)
            {
                tokenInfo = new OauthTokenInfo(response.User, response.AccessToken);
                return true;
            }

            tokenInfo = null;

            if (response.Error.ErrorCode == "InvalidSessionId")
                return false;

            throw new Exception(response.Error.Message);
        }

        readonly IPlasticWebRestApi mRestApi;
    }
}
