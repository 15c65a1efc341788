/*
 * Network response carrying a list of ReplicationSourceInfo entries. On the way out, the untyped
 * IList is copied into a typed array for ObjectSerialization; on the way in, the array read back
 * is wrapped in a List.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReplicationSourceInfoListResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public IList ReplicationSourceList;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The array is sized from Count and filled by CopyTo, so ReplicationSourceList must be
            // non-null and hold only ReplicationSourceInfo objects for the copy to succeed.
            ReplicationSourceInfo[] replicationSourceInfoList =
                new ReplicationSourceInfo[ReplicationSourceList.Count];
            ReplicationSourceList.CopyTo(replicationSourceInfoList, 0);
            ObjectSerialization.SerializeReplicationSourceInfoArray(
                replicationSourceInfoList, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // After Deserialize the field holds a List<ReplicationSourceInfo>, whatever IList type
            // the sender used.
            ReplicationSourceList = new List<ReplicationSourceInfo>(
                ObjectSerialization.DeserializeReplicationSourceInfoArray(reader));
        }
    }
}
