/*
 * Chooses the hash algorithm used for content comparison: MD5 by default, and SHA-1 once
 * SetFIPSCompliant has been called. The switch is process-wide and cannot be turned back, and each
 * call returns a new instance.
 */
using System.Security.Cryptography;

namespace Codice.CM.Client.Differences
{
  public static class HashAlgorithmProvider
    {
        private static bool mbIsFIPSCompliant = false;

        public static void SetFIPSCompliant()
        {
            mbIsFIPSCompliant = true;
        }

        public static HashAlgorithm GetHashAlgorithm()
        {
            if (mbIsFIPSCompliant)
                return new SHA1CryptoServiceProvider();
            else
                return new MD5CryptoServiceProvider();
        }
    }
}
