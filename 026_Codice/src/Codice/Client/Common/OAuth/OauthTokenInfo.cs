namespace Codice.Client.Common.OAuth
{
    /// <summary>
    /// A secret will have two parts, the user and the token, having both we can 
    /// sign other requests.
    /// </summary>
    public class OauthTokenInfo
    {
        public readonly string User;
        public readonly string AccessToken;

        public OauthTokenInfo(string user, string accessToken)
        {
            User = user;
            AccessToken = accessToken;
        }
    }
}
