/*
 * Converts between the AES encryption types and the names stored in key files.
 */
using System;

namespace Codice.CM.Common.Encryption
{
    static class EncryptionType
    {
        /// <summary>
        /// Matches AES128, AES192 or AES256, ignoring case. Any other text yields None, which
        /// KeyFile treats as an invalid type rather than this method throwing.
        /// </summary>
        internal static EnumCompressionType FromString(string encryption)
        {
            // A null argument throws here, because Equals is called on it.
            if (encryption.Equals(AES_128_KEY, StringComparison.OrdinalIgnoreCase))
                return EnumCompressionType.Aes128;

            if (encryption.Equals(AES_192_KEY, StringComparison.OrdinalIgnoreCase))
                return EnumCompressionType.Aes192;

            if (encryption.Equals(AES_256_KEY, StringComparison.OrdinalIgnoreCase))
                return EnumCompressionType.Aes256;

            return EnumCompressionType.None;
        }

        /// <summary>
        /// Inverse of FromString for the three AES types; None or any other value throws
        /// NotSupportedException.
        /// </summary>
        internal static string ToString(EnumCompressionType encryption)
        {
            switch (encryption)
            {
                case EnumCompressionType.Aes128:
                    return AES_128_KEY;
                case EnumCompressionType.Aes192:
                    return AES_192_KEY;
                case EnumCompressionType.Aes256:
                    return AES_256_KEY;
                default:
                    throw new NotSupportedException(
                        string.Format("Unsupported encryption type {0}.", encryption));
            }
        }

        const string AES_128_KEY = "AES128";
        const string AES_192_KEY = "AES192";
        const string AES_256_KEY = "AES256";
    }
}
