/*
 * Replaces a pooled plaintext buffer with a pooled buffer holding its encrypted form. It keeps
 * whichever buffer matches the pool's bucket size for the encrypted length. dataBuffer must come
 * from the same pool, since on success one of the two buffers is handed back to it and dataBuffer
 * then points at the kept one.
 */
using System;

using Codice.Utils.Buffers;
using Codice.CM.Common.Serialization;

namespace Codice.CM.Common.Encryption
{
    public static class EncryptData
    {
        public static void EncryptUsingBufferPool(
            ref byte[] dataBuffer,
            ref int dataLength,
            IDataEncryptor encryptor,
            FlexibleBufferPool bufferPool)
        {
            byte[] encryptedBuffer = bufferPool.TakeBuffer(
                AesEncryptionService.CalculateEncryptedSize(dataLength), 0);

            try
            {
                // dataLength now holds the encrypted length. For AesEncryptionService this is at
                // most CalculateEncryptedSize of the plaintext, the size encryptedBuffer was taken
                // for.
                dataLength = encryptor.Encrypt(dataBuffer, dataLength, encryptedBuffer);

                int encryptedBufferSelectedSize = bufferPool.CalculateBufferSizeForSize(dataLength);

                // No other option but taken "encryptedBuffer" is the right bucket size.
                if (encryptedBufferSelectedSize == encryptedBuffer.Length)
                {
                    bufferPool.ReturnBuffer(dataBuffer);
                    dataBuffer = encryptedBuffer;
                    return;
                }
                // "dataBuffer" was the right size and it is already taken.
                if (encryptedBufferSelectedSize == dataBuffer.Length)
                {
                    Buffer.BlockCopy(encryptedBuffer, 0, dataBuffer, 0, dataLength);
                    bufferPool.ReturnBuffer(encryptedBuffer);
                    return;
                }
                // Neither "encryptedBuffer" nor "dataBuffer" are the right size.
                bufferPool.ReturnBuffer(dataBuffer);
                // Taken from the bufferPool argument.
                dataBuffer = bufferPool.TakeBuffer(dataLength, 0);
                Buffer.BlockCopy(encryptedBuffer, 0, dataBuffer, 0, dataLength);
                bufferPool.ReturnBuffer(encryptedBuffer);
            }
            catch
            {
                // The encryption buffer goes back to the pool before the exception propagates.
                bufferPool.ReturnBuffer(encryptedBuffer);
                throw;
            }
        }
    }
}
