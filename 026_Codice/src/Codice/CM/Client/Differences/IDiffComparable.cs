/*
 * A sequence that a diff compares, with an element count, access by index, and equality against
 * another sequence.
 */
namespace Codice.CM.Client.Differences
{
    public interface IDiffComparable
    {
        int NumElements { get; }
        object GetElement(int index);
        bool Equals(IDiffComparable file);
    }
}
