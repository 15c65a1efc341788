using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Codice.Utils
{
    /// <summary>
    /// Password helpers for the config files and the server calls. The reversible forms are
    /// AES with a key of this program, written as Base64 (no ':' or spaces, so they fit the
    /// "user:password" and key file lines); the same text always gives the same cipher, so
    /// ciphers can be compared. The one-way form is the Base64 hash of the text.
    /// </summary>
    public static class CryptoServices
    {
        /// <summary>
        /// SHA-256 in FIPS mode, where MD5 is not allowed; MD5 otherwise.
        /// </summary>
        public static HashAlgorithm GetHashAlgorithm(bool isFIPSCompliant)
        {
            if (isFIPSCompliant)
                return SHA256.Create();

            return MD5.Create();
        }

        public static string GetOneWayCipherPassword(string password, bool isFIPSCompliant)
        {
            using (HashAlgorithm hasher = GetHashAlgorithm(isFIPSCompliant))
            {
                return Convert.ToBase64String(
                    hasher.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }

        /// <summary>
        /// For the passwords kept in the client config (security string, LDAP).
        /// </summary>
        public static string GetCipherPassword(string clearPassword)
        {
            return Encrypt(clearPassword, CIPHER_PURPOSE);
        }

        public static string GetClearPassword(string cipherPassword)
        {
            return Decrypt(cipherPassword, CIPHER_PURPOSE);
        }

        /// <summary>
        /// For the passwords kept in the encryption key files and trigger settings.
        /// </summary>
        public static string GetEncryptedPassword(string password)
        {
            return Encrypt(password, ENCRYPTION_PURPOSE);
        }

        public static string GetDecryptedPassword(string encryptedPassword)
        {
            return Decrypt(encryptedPassword, ENCRYPTION_PURPOSE);
        }

        static string Encrypt(string text, string purpose)
        {
            using (Aes aes = CreateAes(purpose))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(
                    encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        static string Decrypt(string cipherText, string purpose)
        {
            using (Aes aes = CreateAes(purpose))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(
                    decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        static Aes CreateAes(string purpose)
        {
            Aes aes = Aes.Create();

            using (SHA256 sha = SHA256.Create())
            {
                byte[] seed = sha.ComputeHash(Encoding.UTF8.GetBytes(purpose));
                aes.Key = seed;

                byte[] iv = new byte[16];
                Array.Copy(sha.ComputeHash(seed), iv, iv.Length);
                aes.IV = iv;
            }

            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        const string CIPHER_PURPOSE = "Codice.Utils.CryptoServices.Cipher";
        const string ENCRYPTION_PURPOSE = "Codice.Utils.CryptoServices.Encryption";
    }
}
