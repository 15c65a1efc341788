/*
 * List-based counterpart of the array response. The list is turned into an array for writing, and
 * the array read back is wrapped in a new list, so both messages share one wire layout.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class BranchInfoListResponseMessage : INetworkMessage
    {
        public List<BranchInfo> BranchInfoList;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // BranchInfoList must be set before Serialize is called, because ToArray is invoked on
            // it directly.
            ObjectSerialization.SerializeBranchInfoArray(BranchInfoList.ToArray(), writer, false);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            BranchInfoList = new List<BranchInfo>(ObjectSerialization.DeserializeBranchInfoArray(reader));
        }
    }
}
