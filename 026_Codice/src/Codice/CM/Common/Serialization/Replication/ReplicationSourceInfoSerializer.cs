/*
 * Writes and reads replication operation info as repository id, package flag and source info.
 * Source info is written as GUID, server and repository name. Each serialize and deserialize pair
 * must keep the same field order, because nothing in the stream names the fields.
 */
using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Serialization.Replication
{
    public class ReplicationSourceInfoSerializer
    {
        public static void SerializeReplicationInfo(
            PlasticBinaryWriter writer, ReplicationOperationInfo replOpInfo)
        {
            SerializedObjectManager.SerializeRepId(replOpInfo.RepId, writer);
            writer.WriteBool(replOpInfo.bPackage);
            SerializeReplicationSourceInfo(writer, replOpInfo.Source);
        }

        public static ReplicationOperationInfo
            DeserializeReplicationInfo(PlasticBinaryReader reader)
        {
            ReplicationOperationInfo ret = new ReplicationOperationInfo();
            ret.RepId = SerializedObjectManager.DeserializeRepId(reader);
            ret.bPackage = reader.ReadBoolean();
            ret.Source = DeserializeReplicationSourceInfo(reader);
            return ret;
        }

        public static void SerializeReplicationSourceInfo(
            PlasticBinaryWriter writer, ReplicationSourceInfo replSourceInfo)
        {
            SerializedObjectManager.SerializeGUID(replSourceInfo.GUID, writer);
            // Null strings are written as empty, so they read back as empty strings, not null.
            writer.WriteString(replSourceInfo.Server ?? string.Empty);
            writer.WriteString(replSourceInfo.RepositoryName ?? string.Empty);
        }

        public static ReplicationSourceInfo
            DeserializeReplicationSourceInfo(PlasticBinaryReader reader)
        {
            ReplicationSourceInfo ret = new ReplicationSourceInfo();
            ret.GUID = SerializedObjectManager.DeserializeGUID(reader);
            ret.Server = reader.ReadString();
            ret.RepositoryName = reader.ReadString();
            return ret;
        }
    }
}
