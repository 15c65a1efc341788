/*
 * Contract for decrypting data packets, read from a BinaryReader or a byte array, into a
 * caller-supplied buffer that is obtained and released through this same interface.
 */
namespace Codice.CM.Common.Serialization
{
    public interface IDataPacketDecryptor
    {
        int Decrypt(
            System.IO.BinaryReader reader,
            int size,
            EnumCompressionType encryption,
            byte[] decryptedDataBuffer);

        int Decrypt(
            byte[] data,
            int dataLen,
            EnumCompressionType encryption,
            byte[] decryptedDataBuffer);

        byte[] GetDecryptionBuffer(int size);

        void ReleaseDecryptionBuffer(byte[] buffer);
    }
}
