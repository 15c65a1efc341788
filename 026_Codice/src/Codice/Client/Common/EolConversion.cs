/*
 * End-of-line conversion modes stored in a byte. None is 0 and Auto is 1.
 */
namespace Codice.Client.Common
{
    public enum EolConversion : byte
    {
        None = 0,
        Auto,
        CR,
        LF,
        CRLF
    }
}
