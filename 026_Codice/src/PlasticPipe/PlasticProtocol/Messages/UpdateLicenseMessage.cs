/*
 * Sends raw license bytes as a 32-bit length followed by the bytes, after a version byte; only
 * version zero is read back.
 */
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class UpdateLicenseMessage : INetworkMessage
    {
        public byte Version = 0;
        public byte[] LicenseData;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // LicenseData must be non-null; an empty array sends only a zero length.
            writer.WriteInt32(LicenseData.Length);
            writer.WriteBytes(LicenseData, 0, LicenseData.Length);
        }
 
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int Length = reader.ReadInt32();
            if (Length < 0)
                throw new InvalidDataException("Invalid license data length: " + Length);

            // Bytes are read one at a time into a growing memory stream, so a large declared
            // length does not allocate its full size up front.
            using (MemoryStream data = new MemoryStream())
            {
                for (int i = 0; i < Length; i++)
                    data.WriteByte(reader.ReadByte());

                LicenseData = data.ToArray();
            }
        }
    }
}
