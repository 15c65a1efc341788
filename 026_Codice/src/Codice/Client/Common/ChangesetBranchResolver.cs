/*
 * Finds the branch of a changeset with two server calls through CmConnection: the first fetches
 * the ChangesetInfo by id, and the second fetches the branch named by its BranchId.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
	public static class ChangesetBranchResolver
    {
        public static BranchInfo GetChangesetBranchInfo(
            RepositoryInfo repInfo, long changesetId)
        {
            ChangesetInfo csetInfo = GetChangesetInfo(repInfo, changesetId);

            return GetBranchInfo(repInfo, csetInfo);
        }

        static ChangesetInfo GetChangesetInfo(
            RepositoryInfo repInfo, long changesetId)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).
                GetChangesetInfo(repInfo.Id, changesetId);
        }

        static BranchInfo GetBranchInfo(RepositoryInfo repInfo, ChangesetInfo csInfo)
        {
            // An unknown changeset gives a null branch instead of an error.
            if (csInfo == null)
                return null;

            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, csInfo.BranchId);
        }
    }
}
