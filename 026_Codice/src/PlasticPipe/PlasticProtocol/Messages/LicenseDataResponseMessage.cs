/*
 * Returns license data in a versioned response, accepting only version zero on read. The license
 * type travels as a fixed one-byte code rather than its enum value, and both dates travel as
 * DateTime tick counts; the two private helpers write and read every field in one fixed order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class LicenseDataResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public LicenseData LicenseData;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializeLicenseData(LicenseData, writer);
        }
 
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            LicenseData = DeserializeLicenseData(reader);
        }

        static void SerializeLicenseData(
            LicenseData lic,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt32(lic.UserNumber);

            // Codes are 0 for limited-date, 1 for limited-days and 2 for unlimited; any other type
            // is also sent as 2.
            switch (lic.LicenseType)
            {
                case EnumLicenseType.eltLimitedDate: writer.WriteByte(0); break;
                case EnumLicenseType.eltLimitedDays: writer.WriteByte(1); break;
                case EnumLicenseType.eltUnlimited: 
                default:
                    writer.WriteByte(2); break;
            }

            writer.WriteInt32(lic.Edition);
            writer.WriteInt64(lic.ExpirationDate.Ticks);
            writer.WriteInt32(lic.NumberOfDays);
            writer.WriteString(lic.ClientName);
            writer.WriteInt64(lic.GenerationDate.Ticks);
            writer.WriteInt64(lic.Features);
        }

        static LicenseData DeserializeLicenseData(PlasticBinaryReader reader)
        {
            LicenseData lic = new LicenseData();

            lic.UserNumber = reader.ReadInt32();

            byte licType = reader.ReadByte();
            // Unknown codes fall back to unlimited, matching the writer's default.
            switch (licType)
            {
                case 0: lic.LicenseType = EnumLicenseType.eltLimitedDate; break;
                case 1: lic.LicenseType = EnumLicenseType.eltLimitedDays; break;
                case 2: 
                default:
                    lic.LicenseType = EnumLicenseType.eltUnlimited; break;
            }

            lic.Edition = reader.ReadInt32();
            // Only ticks are sent, so a date's Kind is not carried; for example a UTC value reads
            // back with Kind Unspecified.
            lic.ExpirationDate = new DateTime(reader.ReadInt64());
            lic.NumberOfDays = reader.ReadInt32();
            lic.ClientName = reader.ReadString();
            lic.GenerationDate = new DateTime(reader.ReadInt64());
            lic.Features = reader.ReadInt64();

            return lic;
        }
    }
}
