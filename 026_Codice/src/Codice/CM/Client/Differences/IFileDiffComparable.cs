/*
 * A diff comparable that also exposes an integer Size and adds nothing else.
 */
namespace Codice.CM.Client.Differences
{
    public interface IFileDiffComparable : IDiffComparable
    {
        int Size { get; }
    }
}
