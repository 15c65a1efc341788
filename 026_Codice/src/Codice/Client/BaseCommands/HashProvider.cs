using System;
using System.Security.Cryptography;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Hashes data that arrives in pieces: each piece goes through ComputeBytes, and the hash of
    /// all of them is read once, with or without a last piece.
    /// </summary>
    public class HashProvider
    {
        public void ComputeBytes(byte[] data, int length)
        {
            mAlgorithm.TransformBlock(data, 0, length, null, 0);
        }

        public string GetHashCode(byte[] data, int length)
        {
            mAlgorithm.TransformFinalBlock(data ?? new byte[0], 0, length);
            return Convert.ToBase64String(mAlgorithm.Hash);
        }

        public string GetCalculatedHashCode()
        {
            return GetHashCode(null, 0);
        }

        readonly HashAlgorithm mAlgorithm = MD5.Create();
    }
}
