/*
 * Plain data holder pairing a password with an encryption type value.
 */
namespace Codice.CM.Common.Encryption
{
    public class EncryptionSettings
    {
        public string Password;
        public EnumCompressionType EncryptionType;
    }
}
