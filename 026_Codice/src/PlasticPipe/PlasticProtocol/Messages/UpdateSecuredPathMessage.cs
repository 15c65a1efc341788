/*
 * Sends a repository id, a secured path id and a branch id list after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class UpdateSecuredPathMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public long SecuredPathId;
        public Codice.CM.Common.Serialization.LongArray BrIds;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager
                .SerializeRepId(RepId, writer);

            writer.WriteInt64(SecuredPathId);
            // BrIds is written by its own Serialize, so it must be non-null. There is no -1 null
            // marker here, unlike the secured paths query.
            BrIds.Serialize(writer);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            SecuredPathId = reader.ReadInt64();
            // A new LongArray built with a null argument is filled in place from the stream.
            BrIds = new Codice.CM.Common.Serialization.LongArray(null);
            BrIds.Deserialize(reader);
        }

        public byte Version = 0;
    }
}
