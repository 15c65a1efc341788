/*
 * Measures how wide a string is and returns the width as a float.
 */
namespace Codice.CM.Client.Differences
{
    public interface IStringMeasurer
    {
        float GetTextWidth(string s);
    }
}
