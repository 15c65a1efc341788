/*
 * The kinds of difference a diff can report: added, removed or replaced.
 */
namespace Codice.CM.Client.Differences
{
    public enum DifferenceType
    {
        Added,
        Removed,
        Replaced
    }
}
