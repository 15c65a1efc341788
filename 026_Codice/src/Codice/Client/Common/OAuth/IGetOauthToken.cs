/*
 * Tries to get OAuth token info for a server from a state value, and reports success through its
 * bool result.
 */
namespace Codice.Client.Common.OAuth
{
    public interface IGetOauthToken
    {
        bool TryGetFromState(
            string server,
            string state,
            out OauthTokenInfo tokenInfo);
    }
}
