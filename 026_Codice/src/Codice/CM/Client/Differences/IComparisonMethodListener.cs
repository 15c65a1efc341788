/*
 * Callback that receives the new ComparisonMethodTypes value when the comparison method changes.
 */
namespace Codice.CM.Client.Differences
{
    public interface IComparisonMethodListener
    {
        void OnComparisonMethodChanged(ComparisonMethodTypes comparisonMethod);
    }
}
