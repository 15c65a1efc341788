/*
 * Text encodings by name. None is first, at 0, and byte order and BOM variants are listed
 * separately.
 */
namespace Codice.Client.Common
{
    public enum EncodingType
    {
        None,
        Ansi,
        Ascii,
        Utf7,
        Utf8,
        Utf8WithBom,
        Utf16LittleEndian,
        Utf16BigEndian,
        Utf32LittleEndian,
        Utf32BigEndian,
    }
}
