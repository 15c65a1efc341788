/*
 * Compares two byte arrays element by element, such as the MD5 digests from
 * CertificateMd5HashCalculator.
 */
namespace PlasticPipe.Certificates 
{
    static class HashComparer
    {
        internal static bool AreEquals(byte[] hash1, byte[] hash2)
        {
            // When either array is null, they count as equal only if both are null.
            if (hash1 == null || hash2 == null)
                return hash1 == hash2;

            if (hash1.Length != hash2.Length)
                return false;

            for(int i = 0; i < hash1.Length; i++)
            {
                if (hash1[i] != hash2[i])
                    return false;
            }

            return true;
        }
    }
}
