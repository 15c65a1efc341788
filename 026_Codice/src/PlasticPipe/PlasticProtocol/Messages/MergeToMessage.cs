/*
 * Sends a merge source and a comment. The version byte is written first and passed to the
 * merge-source serializer on both write and read.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class MergeToMessage : INetworkMessage
    {
        public byte Version = 2;

        public MergeSource MergeSource;
        public string Comment;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ItemHandlerMessagesSerialization.Merge.SerializeMergeSource(
                MergeSource, writer, Version);

            // The comment follows the merge source and is written as given; a null is not replaced
            // with an empty string here.
            writer.WriteString(Comment);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version read, with 0 and 2 given as bounds, is stored and then passed to
            // DeserializeMergeSource, so it must be read first.
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 2);

            MergeSource = ItemHandlerMessagesSerialization.Merge.DeserializeMergeSource(
                reader, Version);

            Comment = reader.ReadString();
        }
    }
}
