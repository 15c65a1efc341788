/*
 * Builds the web addresses the client opens for the dashboard, the service sign-up page and the
 * documentation. Dashboard addresses are the shared base followed by the organization name and a
 * fixed path; the sign-up and documentation addresses are fixed strings.
 */
namespace PlasticGui
{
    public static class UnityUrl
    {
        public static class UnityDashboard
        {
            public static string Get()
            {
                return UNITY_DASHBOARD_BASE_URL;
            }

            public static string GetForCodeReview(string orgName, string repName)
            {
                // Only this address ends with a trailing slash; the organization and repository
                // names are inserted as given, without escaping.
                return string.Format(
                    "{0}/{1}/repositories/{2}/code-reviews/",
                    UNITY_DASHBOARD_BASE_URL,
                    orgName,
                    repName);
            }

            public static string GetForConfigureLockRules(string orgName)
            {
                return string.Format(
                    "{0}/{1}/lock-rules",
                    UNITY_DASHBOARD_BASE_URL,
                    orgName);
            }

            public static string GetForInviteUsers(string orgName)
            {
                return string.Format(
                    "{0}/{1}/users",
                    UNITY_DASHBOARD_BASE_URL,
                    orgName);
            }

            static string UNITY_DASHBOARD_BASE_URL = "https://dashboard.unity3d.com/organizations/default/plastic-scm/organizations";
        }

        public static class DevOps
        {
            const string GET_STARTED_UNITY_DEVOPS_URL = "https://service-store.unity.com/order/create?sku=UTY-CLD-BLD";

            public static string GetSignUp()
            {
                return GET_STARTED_UNITY_DEVOPS_URL;
            }
        }

        public static class Documentation
        {
            const string UNITY_DOCS_BASE_URI = @"https://docs.unity.com/";
            const string SMART_LOCKS_URI = @"devops/en/manual/smart-locks";

            public static string SmartLocks()
            {
                // The base ends with a slash and the relative path starts without one, so plain
                // concatenation gives exactly one separator.
                return UNITY_DOCS_BASE_URI + SMART_LOCKS_URI;
            }
        }
    }
}
