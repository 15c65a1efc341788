/*
 * Immutable pair of an encryption type, typed as EnumCompressionType, and its password, both fixed
 * at construction.
 */
namespace Codice.CM.Common
{
    public sealed class EncryptionSettings
    {
        public readonly EnumCompressionType EncryptionType;
        public readonly string Password;

        public EncryptionSettings(EnumCompressionType encryptionType, string password)
        {
            EncryptionType = encryptionType;
            Password = password;
        }
    }
}
