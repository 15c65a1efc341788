/*
 * Sends a repository id, a path, a tag and a list of branch ids after a version header.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateSecuredPathMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public string Path;
        public string Tag;
        public Codice.CM.Common.Serialization.LongArray BrIds;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Codice.CM.Common.Serialization.SerializedObjectManager
                .SerializeRepId(RepId, writer);

            writer.WriteString(Path);
            writer.WriteString(Tag);
            // BrIds is written through its own instance method, so it must be non-null. Unlike the
            // secured-paths query message, this message writes no null marker.
            BrIds.Serialize(writer);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            Path = reader.ReadString();
            Tag = reader.ReadString();
            // A new LongArray is built with a null argument and then filled from the stream by its
            // own Deserialize.
            BrIds = new Codice.CM.Common.Serialization.LongArray(null);
            BrIds.Deserialize(reader);
        }

        public byte Version = 0;
    }
}
