/*
 * A diff line with its text Content and a cache slot for a precomputed LineComparable that can be
 * set, read and cleared.
 */
namespace Codice.CM.Client.Differences
{
    public interface IDiffLine
    {
        void CachePrecalculatedWords(LineComparable line);
        LineComparable GetPrecalculatedWords();
        void CleanPrecalculatedWords();

        string Content { get; }
    }
}
