/*
 * Holds format templates for web API request paths, grouped by feature, plus helpers that turn an
 * edition and the running platform into path segments. PlasticWebApiUris fills placeholders such
 * as {0} and {1} in order, URI-escaping each argument before substitution and resolving the result
 * against a base URI.
 */
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Common.WebApi
{
    public static class WebApiEndpoints
    {
        const string WEB_API_PREFIX = "";

        public static class LastVersion
        {
            /// <summary>
            /// Editions not listed in the switch map to "enterprise", the same value as
            /// Edition.Enterprise.
            /// </summary>
            public static string GetEditionString(Edition edition)
            {
                switch(edition)
                {
                    case Edition.Enterprise:
                        return "enterprise";
                    case Edition.Team:
                        return "team";
                    case Edition.Cloud:
                        return "cloud";
                    case Edition.Dvcs:
                        return "dvcs";
                    default:
                        return "enterprise";
                }
            }
            /// <summary>
            /// Checks Windows first, then Mac; any other platform is reported as "linux".
            /// </summary>
            public static string GetPlatformString()
            {
                 if (PlatformIdentifier.IsWindows())
                    return "windows";
                else if (PlatformIdentifier.IsMac())
                    return "macos";
                else // Linux
                    return "linux";
            }

            /// <summary>
            /// Needs three format arguments; passing fewer makes String.Format in BuildUri throw a
            /// FormatException.
            /// </summary>
            public const string NewVersion = WEB_API_PREFIX + "/api/lastversion/after/{0}/for/{1}/{2}";
        }

        public static class Authentication
        {
            public const string SignUp = WEB_API_PREFIX + "api/authentication/signup";
            public const string Credentials = WEB_API_PREFIX + "api/authentication/credentials/{0}";
            public const string OAuthToken = WEB_API_PREFIX + "api/oauth/token/session/{0}";
            /// <summary>
            /// Takes two arguments, with {0} before "authorize" and {1} after "session", so
            /// argument order matters.
            /// </summary>
            public const string OAuthAuthorize = WEB_API_PREFIX + "api/oauth/{0}/authorize/session/{1}";
        }

        public static class Cloud
        {
            /// <summary>
            /// Templates with a segment after "organizations/" take it as {0}; the others take no
            /// arguments.
            /// </summary>
            public const string Organizations = WEB_API_PREFIX + "/api/cloud/organizations";
            public const string GetDrives = WEB_API_PREFIX + "/api/cloud/drives";
            public const string GetDatacenters = WEB_API_PREFIX + "/api/cloud/datacenters";
            public const string GetSSOProviders = WEB_API_PREFIX + "/api/cloud/organizations/{0}/sso-providers";
            public const string GetRegionData = WEB_API_PREFIX + "/api/cloud/organizations/{0}/region";
            public const string IsValidOrganization = WEB_API_PREFIX + "/api/cloud/organizations/{0}/is-valid";
            public const string GetOrganizationHelpActions = WEB_API_PREFIX + "/api/cloud/organizations/{0}/help-actions";
            public const string GetWelcomePage = WEB_API_PREFIX + "/api/cloud/organizations/{0}/welcome-page";
            public const string SendOrganizationsEmail = WEB_API_PREFIX + "/api/cloud/send-organizations-email";
        }

        public static class Event
        {
            /// <summary>
            /// Takes no arguments, so any arguments passed to BuildUri are escaped but left unused
            /// by String.Format.
            /// </summary>
            public const string PutEvents = WEB_API_PREFIX + "/api/event";
        }
    }
}
