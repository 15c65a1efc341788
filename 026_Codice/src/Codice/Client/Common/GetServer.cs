/*
 * Returns "<organization>.cloud" when ServerOrganizationParser finds an organization in the server
 * string, otherwise the server string unchanged.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class GetServer
    {
        public static string FromRepositorySpec(RepositorySpec repSpec)
        {
            string organization = ServerOrganizationParser.GetOrganizationFromServer(
                repSpec.Server);

            if (!string.IsNullOrEmpty(organization))
                return organization + ".cloud";

            return repSpec.Server;
        }
    }
}
