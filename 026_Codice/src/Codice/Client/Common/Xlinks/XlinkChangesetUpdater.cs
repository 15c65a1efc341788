using System;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Common.Xlinks
{
    /// <summary>
    /// Repoints a ClientXlink to another changeset. It looks up that changeset on the xlink's
    /// repository server and stores both its GUID and the numeric id on the xlink.
    /// </summary>
    public static class XlinkChangesetUpdater
    {
        public static void UpdateXlinkTargetCset(ClientXlink xlink, long csetId)
        {
            // The GUID lookup runs first, so a failed lookup throws before either field on the
            // xlink is changed.
            xlink.SetNewChangeset(GetChangesetGuid(xlink.RepSpec, csetId));
            xlink.ChangesetId = csetId;
        }

        static Guid GetChangesetGuid(RepositorySpec repSpec, long csetId)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            ChangesetInfo cs = itemHandler.GetChangesetInfo(repInfo.Id, csetId);

            // A missing changeset raises CHANGESET_DOESNTEXIST with the requested id.
            if (cs == null)
                throw new CmException("CHANGESET_DOESNTEXIST", csetId);

            return cs.GUID;
        }
    }
}
