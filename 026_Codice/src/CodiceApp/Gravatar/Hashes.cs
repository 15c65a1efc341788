/*
 * Hashes a string's UTF-8 bytes with the algorithm CryptoServices selects for the FIPS flag, and
 * returns the digest as lowercase hex.
 */
using System.Text;

using Codice.Utils;

namespace CodiceApp.Gravatar
{
    public static class Hashes
    {
        public static string GetHexHashCode(string inputString, bool isFIPSCompliant)
        {
            byte[] bytes = CalcHashCode(inputString, isFIPSCompliant);

            return ToHexString(bytes);
        }

        static byte[] CalcHashCode(string inputString, bool isFIPSCompliant)
        {
            byte[] hashInput = System.Text.Encoding.UTF8.GetBytes(inputString);

            System.Security.Cryptography.HashAlgorithm hasher =
                CryptoServices.GetHashAlgorithm(isFIPSCompliant);

            return hasher.ComputeHash(hashInput);
        }

        static string ToHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));

            return sb.ToString();
        }
    }
}
