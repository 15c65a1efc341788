/*
 * The states a file conflict can be in: automatic, not automatic, or resolved.
 */
namespace Codice.CM.Client.Differences
{
    public enum FileConflictTypes
    {
        Automatic,
        NotAutomatic,
        Resolved
    }
}
