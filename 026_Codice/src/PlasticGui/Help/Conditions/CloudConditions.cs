/*
 * Builds the help conditions for the cloud repositories view. The item count, the filter state and
 * the organization name are added directly, and the edition check, which needs a license query,
 * goes through SecureCondition.Add.
 */
using System.Collections.Generic;

namespace PlasticGui.Help.Conditions
{
    public static class CloudConditions
    {
        public static List<Condition> Get(
           int repositoriesCount,
           string currentFilter,
           string defaultServer,
           string organizationName,
           IPlasticAPI api)
        {
            List<Condition> result = new List<Condition>();

            result.Add(new Condition(
                "view-items-count", repositoriesCount));

            // Both a null and an empty filter string count as no filter.
            result.Add(new Condition(
                "filter-enabled",
                !string.IsNullOrEmpty(currentFilter)));

            SecureCondition.Add(
                "team-enterprise-edition",
                () => IsTeamEnterpriseEdition(defaultServer, api),
                result);

            result.Add(new Condition(
                "cloud-organization-name", organizationName));

            return result;
        }

        /// <summary>
        /// Any edition other than Free counts, so the name covers every paid edition. The license
        /// data is requested for the given server on every evaluation.
        /// </summary>
        static bool IsTeamEnterpriseEdition(string server, IPlasticAPI api)
        {
            return api.GetLicenseData(server).Edition !=
                (int)Codice.CM.Common.Edition.Free;
        }
    }
}
