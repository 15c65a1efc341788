/*
 * Plain holder pairing a provider name with its sign-in URL string.
 */
namespace Codice.CM.Common
{
    public class OidcSignInInfo
    {
        public string ProviderName;
        public string SignInUrl;
    }
}
