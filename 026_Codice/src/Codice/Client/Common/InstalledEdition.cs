/*
 * Turns the edition reported by EditionToken into a config string, checking cloud before DVCS and
 * falling back to the team or enterprise value.
 */
using Codice.Utils;

namespace Codice.Client.Common
{
    public static class InstalledEdition
    {
        public static string Get()
        {
            if (EditionToken.IsCloudEdition())
                return CLOUD_CONFIG_VALUE;

            if (EditionToken.IsDvcsEdition())
                return DVCS_CONFIG_VALUE;

            return TEAM_OR_ENTERPRISE_CONFIG_VALUE;
        }

        public const string CLOUD_CONFIG_VALUE = "cloud";
        public const string DVCS_CONFIG_VALUE = "dvcs";
        public const string TEAM_OR_ENTERPRISE_CONFIG_VALUE = "team_or_enterprise";
    }
}
