/*
 * Encrypts data packets into a buffer or onto a writer, reports its encryption type, and hands out
 * and takes back encryption buffers.
 */
namespace Codice.CM.Common.Serialization
{
    public interface IDataPacketEncryptor
    {
        EnumCompressionType EncryptionType
        { get; }

        int Encrypt(byte[] data, int dataSize, byte[] encryptionBuffer);

        void Encrypt(byte[] data, int dataSize, PlasticBinaryWriter writer);

        byte[] GetEncryptionBuffer(int dataSize);

        void ReleaseEncryptionBuffer(byte[] buffer);
    }
}
