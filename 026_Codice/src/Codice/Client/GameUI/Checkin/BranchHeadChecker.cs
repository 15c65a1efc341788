/*
 * Checks whether a checkin tree still sits on its branch's current head by fetching the branch
 * from the server and comparing its changeset with the tree's head changeset.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.GameUI.Checkin;

namespace Codice.Client.GameUI.Checkin
{
    internal static class BranchHeadChecker
    {
        internal static bool IsHeadUpToDate(CheckinTree ciTree)
        {
            var branchHandler = CmConnection.Get().GetBranchHandler(
                ciTree.RepInfo.Server);

            var branchInfo = branchHandler.GetBranchInfo(
                ciTree.RepInfo.Id, ciTree.GetBranchId());

            // A missing branch raises BRANCH_DOESNOTEXIST with one argument formatted as
            // branchId@repSpec.
            if (branchInfo == null)
                throw new CmClientException("BRANCH_DOESNOTEXIST",
                    string.Format("{0}@{1}", ciTree.GetBranchId(), ciTree.RepInfo.GetRepSpec()));

            return branchInfo.Changeset == ciTree.HeadChangeset;
        }
    }
}
