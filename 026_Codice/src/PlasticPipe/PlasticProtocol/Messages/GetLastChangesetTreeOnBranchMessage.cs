/*
 * Sends a repository id, a branch id, a path and tree options behind a version byte, and reads
 * them back in the same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetLastChangesetTreeOnBranchMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;
        public string CmPath;
        public TreeOptions TreeOptions;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(BranchId);
            // The path is a plain string with no check here.
            writer.WriteString(CmPath);
            // TreeOptions travels as one byte, so its values must fit in a byte. On read the byte
            // is cast back without checking that it names a defined member.
            writer.WriteByte((byte)TreeOptions);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            BranchId = reader.ReadInt64();
            CmPath = reader.ReadString();
            TreeOptions = (TreeOptions)reader.ReadByte();
        }
    }
}
