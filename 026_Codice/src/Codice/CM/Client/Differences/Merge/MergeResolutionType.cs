/*
 * Five merge resolution choices: only one, only source, only destination, try, and forced.
 */
namespace Codice.CM.Client.Differences.Merge
{
    public enum MergeResolutionType
    {
        OnlyOne,
        OnlySrc,
        OnlyDst,
        Try,
        Forced
    }
}
