/*
 * Moves a merge source behind a version byte, and passes that version to the merge-source
 * serializer on both write and read.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CalculateMergeMessage : INetworkMessage
    {
        public byte Version = 2;

        public MergeSource MergeSource;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ItemHandlerMessagesSerialization.Merge.SerializeMergeSource(
                MergeSource, writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version read, with 0 and 2 given as bounds, is stored and passed on, so the
            // merge-source reader sees the version the writer sent.
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 2);

            MergeSource = ItemHandlerMessagesSerialization.Merge.DeserializeMergeSource(
                reader, Version);
        }
    }
}
