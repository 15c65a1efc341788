/*
 * Receives, through Clicked, the line number picked in a diff summary.
 */
namespace Codice.CM.Client.Differences
{
    public interface IDiffSummaryListener
    {
        void Clicked(int line);
    }
}
