/*
 * Carries an optional block of raw bytes as a version byte, an Int32 length and then the bytes.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ByteArrayMessage : INetworkMessage
    {
        public byte Version = 0;

        public byte[] ByteArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Null is written as length -1 so it stays distinct from an empty array, which is
            // written as 0 with no bytes after it.
            if (ByteArray == null)
            {
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(ByteArray.Length);
            writer.WriteBytes(ByteArray, 0, ByteArray.Length);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int len = reader.ReadInt32();
            // On -1 ByteArray is left unassigned, so a new message keeps null.
            if (len == -1)
                return;

            ByteArray = new byte[len];
            reader.Read(ByteArray, 0, len);
        }
    }
}
