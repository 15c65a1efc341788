/*
 * Byte-sized action codes. NotDefined is zero, so an unset byte reads as NotDefined.
 */
namespace Codice.Client.Common
{
    public enum UserAction : byte
    {
        NotDefined = 0x00,
        None = 0x01,
        Warn = 0x02,
        Fail = 0x03,
        Shelve = 0x04
    }
}
