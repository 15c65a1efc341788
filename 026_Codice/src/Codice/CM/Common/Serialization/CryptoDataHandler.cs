/*
 * Re-ciphers object payloads on their way into or out of a data packet. Payloads whose compression
 * value carries AES bits are decrypted with the decryptor. The result is then encrypted with the
 * encryptor if one is set, or written plain otherwise. GetCompression adjusts the stored
 * compression value the same way, so header and payload agree. Pooled buffers come from the
 * decryptor when there is one and from the encryptor otherwise, so the code needs at least one of
 * the two to be non-null.
 */
namespace Codice.CM.Common.Serialization
{
    internal class CryptoDataHandler
    {
        /// <summary>
        /// Any of these bits set in a compression value marks the payload as encrypted. The bits
        /// themselves are what gets passed to the decryptor as the encryption type.
        /// </summary>
        const EnumCompressionType ENCRYPTION_MASK =
            EnumCompressionType.Aes128 |
            EnumCompressionType.Aes192 |
            EnumCompressionType.Aes256;

        const short SHORT_ENCRYPTION_MASK =
            (short)ENCRYPTION_MASK;

        internal CryptoDataHandler(IDataDecryptor decryptor, IDataEncryptor encryptor)
        {
            mDecryptor = decryptor;

            mEncryptor = encryptor;
        }

        internal static bool IsEncrypted(short compression)
        {
            return (compression & SHORT_ENCRYPTION_MASK) != 0;
        }

        /// <summary>
        /// With a decryptor, the input's AES bits are cleared because the payload will be
        /// decrypted; with an encryptor, its own flag is then ORed in. For example, a compression
        /// flag plus Aes128 with only a decryptor becomes the compression flag alone. Adding an
        /// Aes256 encryptor yields the compression flag plus Aes256.
        /// </summary>
        internal short GetCompression(short compression)
        {
            EnumCompressionType compressionType = (EnumCompressionType)compression;

            if (mDecryptor != null)
                compressionType = RemoveEncryption(compressionType);

            if (mEncryptor != null)
                compressionType = (EnumCompressionType)((short)compressionType | (short)mEncryptor.EncryptionType);

            return (short)compressionType;
        }

        internal void WriteCypheredData(
            long objId,
            byte[] data,
            int dataLen,
            short compression,
            PlasticBinaryWriter writer)
        {
            // Plain input skips decryption, so no decryptor is needed for it, but it may still be
            // encrypted on output.
            if (!IsEncrypted(compression))
            {
                WriteEncryptedData(data, dataLen, writer);
                return;
            }

            // The decrypted length replaces dataLen for output. The pooled buffer is returned in
            // finally even when DecryptData throws.
            byte[] decryptedDataBuffer = GetCryptoBuffer(dataLen);

            try
            {
                int decrytedLength = DecryptData(
                    objId, compression, data, dataLen, decryptedDataBuffer);

                WriteEncryptedData(
                    decryptedDataBuffer, decrytedLength, writer);
            }
            finally
            {
                ReleaseCryptoBuffer(decryptedDataBuffer);
            }
        }

        /// <summary>
        /// Reads size stored bytes, decrypts them if result.compression has AES bits, re-encrypts
        /// them if an encryptor is set, and copies the outcome into result.Data. Returns the final
        /// byte count. Without bAllocateBuffer, result.Data must already hold that many bytes.
        /// </summary>
        internal int ReadCypheredData(
            ref PacketFileReader.FileData result,
            System.IO.BinaryReader reader,
            int size,
            bool bAllocateBuffer)
        {
            byte[] decryptedDataBuffer = GetCryptoBuffer(size);

            try
            {
                size = ReadDecryptedData(
                    result.objId, result.compression,
                    reader, size, decryptedDataBuffer);

                return WriteEncryptedData(
                    decryptedDataBuffer, size, bAllocateBuffer, ref result);
            }
            finally
            {
                ReleaseCryptoBuffer(decryptedDataBuffer);
            }
        }

        int DecryptData(
            long objId, 
            short compression,
            byte[] data, 
            int dataLen,
            byte[] decryptedDataBuffer)
        {
            // Encrypted input with no decryptor cannot be re-ciphered, so the failure reports the
            // object id.
            if (mDecryptor == null)
                throw new CmException("CANNOT_DECRYPT_DATA", objId);

            EnumCompressionType encryption = GetEncryption(compression);

            int decrypted = mDecryptor.Decrypt(
                data, dataLen, encryption, decryptedDataBuffer);

            return decrypted;
        }

        void WriteEncryptedData(
            byte[] data,
            int size,
            PlasticBinaryWriter writer)
        {
            // The encryptor writes its own framing. Without one, the payload goes out as an Int32
            // length followed by the bytes, the same framing DataPacketWriter uses when there is
            // no handler.
            if (mEncryptor != null)
            {
                mEncryptor.Encrypt(data, size, writer);
                return;
            }

            writer.WriteInt32(size);
            writer.WriteBytes(data, 0, size);
        }

        int WriteEncryptedData(
            byte[] data,
            int size,
            bool bAllocateBuffer,
            ref PacketFileReader.FileData result)
        {
            if (mEncryptor == null)
                return WriteData(data, size, bAllocateBuffer, ref result);

            // Encrypted output goes through a buffer from the encryptor's own pool, released in
            // finally.
            byte[] encryptedDataBuffer = mEncryptor.GetEncryptionBuffer(size);

            try
            {
                size = mEncryptor.Encrypt(data, size, encryptedDataBuffer);

                return WriteData(
                    encryptedDataBuffer, size, bAllocateBuffer, ref result);
            }
            finally
            {
                mEncryptor.ReleaseEncryptionBuffer(encryptedDataBuffer);
            }
        }

        int WriteData(
            byte[] data,
            int size,
            bool bAllocateBuffer,
            ref PacketFileReader.FileData result)
        {
            // A new exact-size array replaces result.Data only when bAllocateBuffer is set.
            if (bAllocateBuffer)
                result.Data = new byte[size];

            System.Buffer.BlockCopy(data, 0, result.Data, 0, size);
            return size;
        }

        /// <summary>
        /// Picks the pool exactly as GetCryptoBuffer does, decryptor first. Since only the
        /// constructor sets these fields, each buffer goes back to the pool it came from.
        /// </summary>
        void ReleaseCryptoBuffer(byte[] buffer)
        {
            if (mDecryptor != null)
            {
                mDecryptor.ReleaseDecryptionBuffer(buffer);
                return;
            }

            mEncryptor.ReleaseEncryptionBuffer(buffer);
        }

        byte[] GetCryptoBuffer(int size)
        {
            return mDecryptor != null ? mDecryptor.GetDecryptionBuffer(size) 
                : mEncryptor.GetEncryptionBuffer(size);
        }

        int ReadDecryptedData(
            long objId,
            short compression,
            System.IO.BinaryReader reader, 
            int size,
            byte[] decryptedDataBuffer)
        {
            EnumCompressionType encryption = GetEncryption(compression);

            // Unencrypted bytes are read raw, and the count the reader reports becomes the payload
            // length. Only encrypted data requires a decryptor on this path.
            if (encryption == EnumCompressionType.None)
                return reader.Read(decryptedDataBuffer, 0, size);

            if (mDecryptor == null)
                throw new CmException("CANNOT_DECRYPT_DATA", objId);

            return mDecryptor.Decrypt(
                reader, size, encryption, decryptedDataBuffer);
        }

        EnumCompressionType RemoveEncryption(EnumCompressionType compression)
        {
            return (EnumCompressionType)((short)compression & ~(short)ENCRYPTION_MASK);
        }

        EnumCompressionType GetEncryption(short compression)
        {
            return (EnumCompressionType)(compression & SHORT_ENCRYPTION_MASK);
        }

        IDataDecryptor mDecryptor;
        IDataEncryptor mEncryptor;
    }
}
