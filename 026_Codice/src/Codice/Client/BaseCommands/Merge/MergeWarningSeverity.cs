/*
 * Two severities for a merge warning, Info (0) and Warning (1).
 */
namespace Codice.Client.BaseCommands.Merge
{
    public enum MergeWarningSeverity
    {
        Info,
        Warning
    }
}
