/*
 * Adapts a ClientXlink to the shared XlinkBranchExpander. It resolves the xlink's repository spec
 * to repository info and gets branch and item handlers for the xlink's server from the current
 * CmConnection. All other arguments are forwarded unchanged.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.Common.Xlinks
{
    public static class ClientXlinkBranchExpander
    {
        public static BranchInfo GetXlinkExpansionBranchInfo(
            string xlinkCmPath,
            Client.Commands.Xlinks.ClientXlink xlink,
            BranchInfo rootBrInfo,
            BranchInfo parentRepBrInfo,
            bool bAllowBranchExpansion,
            XlinkBranchExpander.IExpansionRulesUpdater rulesUpdater)
        {
            // The xlink's stored ChangesetId is passed directly, so it must already be set; no
            // GUID lookup happens here.
            return XlinkBranchExpander.GetXlinkExpansionBranchInfo(
                RepositorySpecResolverProvider.Get().GetRepInfo(xlink.RepSpec),
                xlinkCmPath,
                xlink,
                xlink.ChangesetId,
                rootBrInfo,
                parentRepBrInfo,
                bAllowBranchExpansion,
                rulesUpdater,
                CmConnection.Get().GetBranchHandler(xlink.RepSpec.Server),
                CmConnection.Get().GetItemHandler(xlink.RepSpec.Server));
        }
    }
}
