/*
 * Asks for a server certificate to be installed, with a flag for adding it to the certificate
 * store. Serialize writes a version byte, the certificate details and the flag, and Deserialize
 * reads them in the same order, accepting only version one; the certificate layout itself lives in
 * two internal static helpers.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class InstallServerCertificateMessage : INetworkMessage
    {
        public byte Version = 1;
        public PlasticCertInfo CertificateInfo;
        public bool AddToStore;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializePlasticCertInfo(CertificateInfo, writer);
            writer.WriteBool(AddToStore);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);
            CertificateInfo = DeserializePlasticCertInfo(reader);
            AddToStore = reader.ReadBoolean();
        }

        /// <summary>
        /// Writes nine strings and three booleans in a fixed order that DeserializePlasticCertInfo
        /// must mirror; there are no presence flags, so how a null string is handled depends on
        /// WriteString.
        /// </summary>
        internal static void SerializePlasticCertInfo(PlasticCertInfo cert, PlasticBinaryWriter writer)
        {
            writer.WriteString(cert.Subject);
            writer.WriteString(cert.Issuer);
            writer.WriteString(cert.Format);
            writer.WriteString(cert.ExpirationDateString);
            writer.WriteString(cert.KeyAlgorithm);
            writer.WriteString(cert.CertHashString);
            writer.WriteString(cert.CalculatedMd5);
            writer.WriteBool(cert.bAlreadyInstalledOnServer);
            writer.WriteBool(cert.NeedsUserCertValidation);
            writer.WriteBool(cert.NeedsUserHostValidation);
            writer.WriteString(cert.Hostname);
            writer.WriteString(cert.CertHostname);
        }

        internal static PlasticCertInfo DeserializePlasticCertInfo(PlasticBinaryReader reader)
        {
            // Object initializer assignments run top to bottom, so the reads happen in the
            // writer's order.
            return new PlasticCertInfo()
            {
                Subject = reader.ReadString(),
                Issuer = reader.ReadString(),
                Format = reader.ReadString(),
                ExpirationDateString = reader.ReadString(),
                KeyAlgorithm = reader.ReadString(),
                CertHashString = reader.ReadString(),
                CalculatedMd5 = reader.ReadString(),
                bAlreadyInstalledOnServer = reader.ReadBoolean(),
                NeedsUserCertValidation = reader.ReadBoolean(),
                NeedsUserHostValidation = reader.ReadBoolean(),
                Hostname = reader.ReadString(),
                CertHostname = reader.ReadString()
            };
        }
    }
}
