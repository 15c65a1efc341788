/*
 * Sends a list of lock records as an Int32 count followed by one record per lock. Each record
 * holds the item GUID and three strings. From version 1 on it also holds the repository id, the
 * item id, the destination and holder branch and revision ids, a one-byte status and a tick
 * timestamp. Deserialize rebuilds each LockInfo through its constructor and substitutes defaults
 * for the fields a version-0 sender omits.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using PlasticPipe.PlasticProtocol.Messages;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class LocksListResponseMessage : INetworkMessage
    {
        public byte Version = 2;

        public List<LockInfo> Locks;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Locks must be non-null here; an empty list writes a count of 0 and no records.
            writer.WriteInt32(Locks.Count);
            for (int i = 0; i < Locks.Count; i++)
            {
                SerializedObjectManager.SerializeGUID(Locks[i].ItemGuid, writer);
                writer.WriteString(Locks[i].CmPath);
                writer.WriteString(Locks[i].SEIDData);
                writer.WriteString(Locks[i].WkName);

                // At version 0 each record stops after the four strings. The remaining fields are
                // written only for later versions, and the matching reads are guarded by Version
                // != 0.
                if (Version == 0)
                {
                    continue;
                }

                SerializedObjectManager.SerializeRepId(Locks[i].RepId, writer);
                writer.WriteInt64(Locks[i].ItemId);
                writer.WriteInt64(Locks[i].DestinationBranchId);
                writer.WriteInt64(Locks[i].DestinationRevisionId);
                writer.WriteInt64(Locks[i].HolderBranchId);
                writer.WriteInt64(Locks[i].HolderRevisionId);
                writer.WriteByte((byte)Locks[i].Status);
                writer.WriteInt64(Locks[i].UtcTicks);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 2);

            int sLists = reader.ReadInt32();
            Locks = new List<LockInfo>();
            for (int i = 0; i < sLists; i++)
            {
                Guid itemGuid = SerializedObjectManager.DeserializeGUID(reader);
                string path = reader.ReadString();
                string seidData = reader.ReadString();
                // This fourth string is the one Serialize writes from WkName, and it is passed to
                // LockInfo in the position after seidData.
                string userName = reader.ReadString();

                // Defaults used when the sender is at version 0: RepId.Invalid, -1 for every id
                // and for the ticks, and Locked as the status.
                RepId repId = RepId.Invalid;
                long itemId = -1;
                long destinationBranchId = -1;
                long destinationRevisionId = -1;
                long holderBranchId = -1;
                long holderRevisionId = -1;
                LockInfo.LockStatus lockStatus = LockInfo.LockStatus.Locked;
                long utcTicks = -1;

                if (Version != 0)
                {
                    repId = SerializedObjectManager.DeserializeRepId(reader);
                    itemId = reader.ReadInt64();
                    destinationBranchId = reader.ReadInt64();
                    destinationRevisionId = reader.ReadInt64();
                    holderBranchId = reader.ReadInt64();
                    holderRevisionId = reader.ReadInt64();
                    lockStatus = (LockInfo.LockStatus)reader.ReadByte();
                    utcTicks = reader.ReadInt64();
                }

                Locks.Add(new LockInfo(
                    repId,
                    itemId,
                    itemGuid,
                    destinationBranchId,
                    destinationRevisionId,
                    holderBranchId,
                    holderRevisionId,
                    lockStatus,
                    path,
                    seidData,
                    userName,
                    utcTicks));
            }
        }
    }
}
