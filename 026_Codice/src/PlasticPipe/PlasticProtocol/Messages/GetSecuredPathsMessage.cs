/*
 * Queries secured paths by repository, path and tag, with an optional branch id list. A missing
 * list is encoded as a -1 count, and the version header depends on whether the list is present.
 */
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetSecuredPathsMessage : INetworkMessage
    {
        public Codice.CM.Common.RepId RepId;
        public string Path;
        public string Tag;
        public Codice.CM.Common.Serialization.LongArray BrIds;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            // With BrIds null the header is Version, which is 1 by default. With BrIds set the
            // header is forced to 0, whatever Version holds.
            MethodVersion.Serialize(
                writer,
                BrIds == null ? Version : (byte)0);

            Codice.CM.Common.Serialization.SerializedObjectManager
                .SerializeRepId(RepId, writer);

            writer.WriteString(Path);
            writer.WriteString(Tag);
            if (BrIds == null)
            {
                writer.WriteInt32(-1);
            }
            else
                BrIds.Serialize(writer);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            RepId = Codice.CM.Common.Serialization.SerializedObjectManager.DeserializeRepId(reader);
            Path = reader.ReadString();
            Tag = reader.ReadString();

            // This Int32 is taken as the list length, so BrIds.Serialize is expected to begin with
            // its count. A value of -1 gives null; any other value, including 0, builds a
            // LongArray read for that length.
            int nullIds = reader.ReadInt32();

            if (nullIds == -1)
            {
                BrIds = null;
            }
            else
            {
                BrIds = new Codice.CM.Common.Serialization.LongArray(null);
                BrIds.DeserializeForLength(reader, nullIds);
            }
        }

        public byte Version = 1;
    }
}
