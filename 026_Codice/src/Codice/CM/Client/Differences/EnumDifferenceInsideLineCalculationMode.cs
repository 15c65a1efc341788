/*
 * A one-byte choice of how differences are found inside a line: none, by words, or by characters.
 */
namespace Codice.CM.Client.Differences
{
    public enum EnumDifferenceInsideLineCalculationMode : byte
    {
        None = 0,
        ByWords = 1,
        ByChars = 2
    }
}
