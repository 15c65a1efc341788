/*
 * Counts of changed, added and deleted entries of a diff, all starting at zero.
 */
namespace Codice.Client.Commands
{
    public class DiffMetricsData
    {
        public int Changed = 0;
        public int Added = 0;
        public int Deleted = 0;
    }
}
