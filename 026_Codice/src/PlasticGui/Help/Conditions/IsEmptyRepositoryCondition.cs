/*
 * Decides whether a repository has no changesets. A workspace whose loaded changeset is above zero
 * is treated as not empty, with no query. Otherwise the code queries for changesets whose parent
 * is 0.
 */
using Codice.CM.Common;

namespace PlasticGui.Help.Conditions
{
    public static class IsEmptyRepositoryCondition
    {
        public static bool Evaluate(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IPlasticAPI api)
        {
            if (wkInfo != null && api.GetLoadedChangeset(wkInfo) > 0)
                return false;

            try
            {
                QueryResult queryResult = api.FindQuery(
                    repSpec, "find changeset where parent = 0");

                // The repository counts as empty when the query returns no result sets, or when
                // its first set has no rows.
                return queryResult.Result.Length == 0
                    || queryResult.Result[0].Count == 0;
            }
            catch (CmException ex)
            {
                // A repository that does not exist counts as empty. Any other CmException is
                // rethrown to the caller.
                if (ex.KeyMessage == "REP_NOT_FOUND")
                    return true;

                throw;
            }
        }
    }
}
