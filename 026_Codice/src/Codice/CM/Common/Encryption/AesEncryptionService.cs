/*
 * Encrypts and decrypts byte buffers with Rijndael in CBC mode, using a key derived from a
 * password. Each message is laid out as a 16-byte salt, then a 16-byte IV, then the ciphertext.
 * Encryption derives one key per instance from a random salt made on first use, so every message
 * from the same instance carries the same salt but a fresh IV. Decryption reads the salt back from
 * the data and derives a key from it, caching the last ten salt/key pairs so repeated messages
 * skip the derivation. Working buffers come from the shared FlexibleBufferPool and go back to it
 * in finally blocks.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Codice.Utils.Buffers;
using Codice.CM.Common.Serialization;

namespace Codice.CM.Common.Encryption
{
    /// <summary>
    /// AES encryption.
    /// 
    /// 128 Aes	Rijndael	128	16 byte
    /// 192 Aes	Rijndael	192	24 byte
    /// 256 Aes	Rijndael	256	32 byte
    /// 
    /// In Rijndael, the Mode should be CipherMode.CBC (which is the default).
    /// The BlockSize in Rijndael should always be 128 bits. Anything else will cause an error. 
    /// </summary>
    public class AesEncryptionService : IDataDecryptor, IDataEncryptor
    {
        /// <summary>
        /// Decryption failures are rethrown as a plain System.Exception carrying this text, so
        /// callers can recognise them by the message alone.
        /// </summary>
        public const string ENCRYPTION_EXCEPTION_MESSAGE =
            "Data cannot be decrypted, please ensure your encryption key password is correct.";

        /// <summary>
        /// Salt and IV sizes are in bytes and BLOCK_SIZE is in bits. Decrypt relies on these
        /// matching the layout that Encrypt writes.
        /// </summary>
        const int SALT_SIZE = 16;
        const int BLOCK_SIZE = 128;
        const int IV_SIZE = 16;

        public AesEncryptionService(
            string password,
            EnumCompressionType encryption)
        {
            mPassword = password;
            mEncryptionType = encryption;
        }

        /// <summary>
        /// Sized by CalculateEncryptedSize so there is room for salt, IV and padded ciphertext.
        /// Each buffer taken here must go back through ReleaseEncryptionBuffer, as Encrypt(writer)
        /// does in its finally block.
        /// </summary>
        public byte[] GetEncryptionBuffer(int dataSize)
        {
            int encryptedBufferSize = CalculateEncryptedSize(dataSize);
            return FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(
                encryptedBufferSize);
        }

        public void ReleaseEncryptionBuffer(byte[] buffer)
        {
            FlexibleBufferPool.Shared.ReturnBuffer(buffer);
        }

        public byte[] GetDecryptionBuffer(int size)
        {
            return FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(size);
        }

        public void ReleaseDecryptionBuffer(byte[] buffer)
        {
            FlexibleBufferPool.Shared.ReturnBuffer(buffer);
        }

        public EnumCompressionType EncryptionType
        {
            get { return mEncryptionType; }
        }

        public object PasswordForTestingOnly
        {
            get { return mPassword; }
        }

        // 48 = 16(salt) + 16(iv) + 16(encryption block overhead)
        public static int CalculateEncryptedSize(int dataSize)
        {
            // This is an upper bound, not the exact size. With the default PKCS7 padding, 100
            // bytes become 112 bytes of ciphertext, 144 in total, within the 148 returned. 96
            // bytes need a whole padding block, giving exactly 144 = 48 + 96.
            return 48 + dataSize;
        }

        public void Encrypt(
            byte[] data,
            int size,
            PlasticBinaryWriter writer)
        {
            byte[] encryptedData = GetEncryptionBuffer(size);
            try
            {
                // size is reassigned to the encrypted length, so the Int32 prefix and the written
                // bytes cover salt, IV and ciphertext together.
                size = this.Encrypt(data, size, encryptedData);
                writer.WriteInt32(size);
                writer.WriteBytes(encryptedData, 0, size);
            }
            finally
            {
                ReleaseEncryptionBuffer(encryptedData);
            }
        }

        public int Encrypt(
            byte[] data,
            int dataSize,
            byte[] encryptedDataBuffer)
        {
            using (SymmetricAlgorithm aes = BuildAesAlgorithm(mEncryptionType))
            {
                // The key is derived once per instance and reused. A fresh IV on each call makes
                // the same plaintext encrypt to different bytes each time.
                aes.Key = GetEncryptionKey();
                aes.GenerateIV();
                return Encrypt(aes, data, dataSize, encryptedDataBuffer);
            }
        }

        int Encrypt(
            SymmetricAlgorithm aes,
            byte[] data,
            int dataSize,
            byte[] encryptedDataBuffer)
        {
            int bytesWritten = 0;

            // Salt first, then IV, then ciphertext. Decrypt reads them back in exactly this order,
            // so reordering these writes makes stored messages unreadable.
            byte[] salt = GetEncryptionSalt();
            bytesWritten += WriteData(salt, encryptedDataBuffer, bytesWritten);
            bytesWritten += WriteData(aes.IV, encryptedDataBuffer, bytesWritten);

            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                // Passing decrypting=false lets a CryptographicException raised while encrypting
                // propagate unchanged.
                bytesWritten += WriteTransform(
                    transform, data, 0, dataSize, encryptedDataBuffer, bytesWritten, false);
            }

            return bytesWritten;
        }

        public int Decrypt(
            BinaryReader reader,
            int size,
            EnumCompressionType encryption,
            byte[] decryptedDataBuffer)
        {
            // size must be the full encrypted length (salt, IV and ciphertext), because the whole
            // buffer is handed to the byte-array Decrypt.
            byte[] dataBuffer = GetDecryptionBuffer(size);
            try
            {
                // Read may return fewer bytes than requested, so keep reading until all size bytes
                // are in the buffer.
                int bytesRead = 0;
                while (bytesRead < size)
                {
                    int read = reader.Read(dataBuffer, bytesRead, size - bytesRead);
                    // A zero read means the stream ended before size bytes arrived, so the method
                    // throws rather than decrypting a partly filled buffer.
                    if (read == 0)
                        throw new EndOfStreamException();
                    bytesRead += read;
                }
                return Decrypt(dataBuffer, size, encryption, decryptedDataBuffer);
            }
            finally
            {
                ReleaseDecryptionBuffer(dataBuffer);
            }
        }

        public int Decrypt(
            byte[] data,
            int size,
            EnumCompressionType encryption,
            byte[] decryptedDataBuffer)
        {
            // For a 144-byte message, cryptoSize is 144 - 16 - 16 = 112 ciphertext bytes, starting
            // at offset 32.
            int cryptoSize = size - SALT_SIZE - IV_SIZE;

            int offset = 0;

            byte[] salt = new byte[SALT_SIZE];
            Buffer.BlockCopy(data, offset, salt, 0, salt.Length);
            offset += salt.Length;

            byte[] iv = new byte[IV_SIZE];
            Buffer.BlockCopy(data, offset, iv, 0, iv.Length);
            offset += iv.Length;

            // Algorithm and key size come from the encryption argument, not this instance's type,
            // so it must match the type used to encrypt. The password is still this instance's.
            using (SymmetricAlgorithm aes = BuildAesAlgorithm(encryption))
            {
                // The key is rebuilt from the salt stored in the message, so data encrypted by
                // another instance with the same password still decrypts.
                aes.Key = GetDecryptionKey(aes.KeySize, salt);
                aes.IV = iv;

                using (ICryptoTransform transform = aes.CreateDecryptor())
                {
                    return WriteTransform(
                        transform, data, offset, cryptoSize, decryptedDataBuffer, 0, true);
                }
            }
        }

        /// <summary>
        /// Lookup is by salt bytes; on a miss the key is derived and stored. Find and add take the
        /// cache lock separately, so two concurrent misses on one salt may both derive and both
        /// add.
        /// </summary>
        byte[] GetDecryptionKey(int keySize, byte[] salt)
        {
            byte[] key = mDecryptionKeyCache.FindKey(salt);

            if (key != null)
                return key;

            key = GenerateKey(keySize, salt);

            mDecryptionKeyCache.AddKey(salt, key);

            return key;
        }

        /// <summary>
        /// Block size of 128 bits and CBC mode are set explicitly. GetKeySize throws
        /// NotSupportedException for any type other than the three AES values.
        /// </summary>
        SymmetricAlgorithm BuildAesAlgorithm(EnumCompressionType encryptionType)
        {
            SymmetricAlgorithm aes = new RijndaelManaged();
            aes.BlockSize = BLOCK_SIZE;
            aes.Mode = CipherMode.CBC;
            aes.KeySize = GetKeySize(encryptionType);
            return aes;
        }

        /// <summary>
        /// Feeds whole blocks through TransformBlock and the tail through TransformFinalBlock,
        /// writing at outputOffset and returning the byte count. Example with 16-byte blocks and
        /// 100 input bytes: when multiple blocks are allowed, 96 bytes go in one TransformBlock
        /// call and the remaining 4 go to TransformFinalBlock.
        /// </summary>
        static int WriteTransform(
            ICryptoTransform transform,
            byte[] input,
            int inputOffset,
            int inputSize,
            byte[] output,
            int outputOffset,
            bool decrypting)
        {
            // Output is tallied from the counts TransformBlock reports it actually wrote, rather
            // than assumed equal to the input consumed.
            int outputBytes = 0;
            int inputBytes;

            // The inputBytes are written incretalmently watching
            // multiple blocks transformation posibility
            for (inputBytes = 0; inputBytes < inputSize; )
            {
                int inputLeft = inputSize - inputBytes;

                // Avoid last blocks which should use TransformFinalBlock ??
                if (inputLeft < transform.InputBlockSize)
                    break;

                if (transform.CanTransformMultipleBlocks)
                {
                    int blocksCount = inputLeft / transform.InputBlockSize;
                    int chunkSize = blocksCount * transform.InputBlockSize;

                    outputBytes += transform.TransformBlock(
                        input,
                        inputOffset + inputBytes,
                        chunkSize,
                        output,
                        outputOffset + outputBytes);

                    inputBytes += chunkSize;
                }
                else
                {
                    outputBytes += transform.TransformBlock(
                        input,
                        inputOffset + inputBytes,
                        transform.InputBlockSize,
                        output,
                        outputOffset + outputBytes);

                    inputBytes += transform.InputBlockSize;
                }
            }

            // Finish with the remaining blocks
            try
            {
                // Encrypting adds padding here and decrypting removes it. A wrong key normally
                // shows up here as a CryptographicException because the padding check fails.
                byte[] lastBlocku = transform.TransformFinalBlock(
                    input,
                    inputOffset + inputBytes,
                    inputSize - inputBytes);

                outputBytes += WriteData(lastBlocku, output, outputOffset + outputBytes);
            }
            catch (CryptographicException ex) //when password is incorrect.
            {
                // Only decryption errors are translated; encryption errors are rethrown as they
                // are.
                if (!decrypting)
                    throw;
                // An exception with a well known exception must be thrown because we need to catch it
                // somewhere else without having to add a reference to Security to the package Plasticpipe
                // which is added to other plastic components like Log4plastic
                throw new System.Exception(ENCRYPTION_EXCEPTION_MESSAGE, ex);
            }

            return outputBytes;
        }

        /// <summary>
        /// Copies the whole source array and returns its length, so callers can advance their write
        /// offset.
        /// </summary>
        static int WriteData(byte[] source, byte[] dest, int destOffset)
        {
            Buffer.BlockCopy(source, 0, dest, destOffset, source.Length);
            return source.Length;
        }

        /// <summary>
        /// The salt is generated once per instance under mSyncLock, filled with random non-zero
        /// bytes, and reused for every later encryption.
        /// </summary>
        byte[] GetEncryptionSalt()
        {
            lock (mSyncLock)
            {
                if (mEncryptionSalt == null)
                {
                    RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
                    mEncryptionSalt = new byte[SALT_SIZE];
                    random.GetNonZeroBytes(mEncryptionSalt);
                }
                return mEncryptionSalt;
            }
        }

        /// <summary>
        /// Returns the key size in bits. Aes128 reuses the BLOCK_SIZE value, 128.
        /// </summary>
        int GetKeySize(EnumCompressionType encryptionType)
        {
            switch (encryptionType)
            {
                case EnumCompressionType.Aes128:
                    return BLOCK_SIZE;
                case EnumCompressionType.Aes192:
                    return 192;
                case EnumCompressionType.Aes256:
                    return 256;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lazily derives the key once, under the same lock as the salt, so the key always matches
        /// the salt written into each message.
        /// </summary>
        byte[] GetEncryptionKey()
        {
            lock (mSyncLock)
            {
                if (mEncrytionKey == null)
                    mEncrytionKey = GenerateKey(GetKeySize(mEncryptionType), GetEncryptionSalt());

                return mEncrytionKey;
            }
        }

        /// <summary>
        /// Rfc2898DeriveBytes with its default iteration count turns password and salt into keySize
        /// / 8 bytes; for example, 256 bits gives 32 bytes. The same password and salt always give
        /// the same key, which is what lets Decrypt rebuild it.
        /// </summary>
        byte[] GenerateKey(int keySize, byte[] salt)
        {
            Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(mPassword, salt);
            return derived.GetBytes(keySize / 8);
        }

        /// <summary>
        /// A ring of the ten most recent salt/key pairs. mCurrent counts additions starting from -1
        /// and only grows; slot mCurrent % 10 holds the newest entry.
        /// </summary>
        class DecryptionKeyCache
        {
            internal byte[] FindKey(byte[] salt)
            {
                lock (mSyncLock)
                {
                    if (mCache == null)
                    {
                        mCache = new KeyInfo[CACHE_SIZE];
                        return null;
                    }

                    if (mCurrent == -1)
                        return null;

                    for (int i = 0; i < CACHE_SIZE; i++)
                    {
                        // Walks backwards from the newest entry. Before ten adds, mCurrent - i
                        // turns negative once the filled slots run out and the loop stops; after
                        // that, all ten slots are scanned. Example: mCurrent 12 visits slots 2, 1,
                        // 0, 9 and so on down to 3.
                        int now = (mCurrent - i) % CACHE_SIZE;
                        if (now < 0)
                            break;

                        KeyInfo keyInfo = mCache[now];
                        if (IsSameSalt(keyInfo.Salt, salt))
                            return keyInfo.Key;
                    }

                    return null;
                }
            }

            internal void AddKey(byte[] salt, byte[] key)
            {
                lock (mSyncLock)
                {
                    KeyInfo info = new KeyInfo();
                    info.Salt = salt;
                    info.Key = key;

                    if (mCache == null)
                        mCache = new KeyInfo[CACHE_SIZE];

                    // Pre-increment moves to the next slot and overwrites the oldest entry once
                    // ten are stored. The eleventh add (mCurrent 10) lands in slot 0.
                    mCache[++mCurrent % CACHE_SIZE] = info;
                }
            }

            /// <summary>
            /// Compares byte by byte; salts of different lengths never match.
            /// </summary>
            bool IsSameSalt(byte[] salt1, byte[] salt2)
            {
                if (salt1.Length != salt2.Length)
                    return false;

                for (int i = 0; i < salt1.Length; i++)
                {
                    if (salt1[i] != salt2[i])
                        return false;
                }

                return true;
            }

            int mCurrent = -1;
            KeyInfo[] mCache = new KeyInfo[CACHE_SIZE];
            object mSyncLock = new object();

            class KeyInfo
            {
                internal byte[] Salt;
                internal byte[] Key;
            }

            const int CACHE_SIZE = 10;
        }

        readonly string mPassword;
        readonly EnumCompressionType mEncryptionType;
        readonly DecryptionKeyCache mDecryptionKeyCache = new DecryptionKeyCache();

        /// <summary>
        /// Both fields stay null until the first encryption, then are set once under mSyncLock and
        /// kept for the life of the instance.
        /// </summary>
        byte[] mEncryptionSalt;
        byte[] mEncrytionKey;

        object mSyncLock = new object();
    }
}
