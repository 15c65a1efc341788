/*
 * Uses the same version, RepId and GUID layout as GetChangesetsOnBranchMessage, unchanged.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ResolveChangesetMessage : GetChangesetsOnBranchMessage
    {
    }
}
