/*
 * Annotate progress states in order: not calculated, loading, calculated; NotCalculated is the
 * default.
 */
namespace PlasticGui.WorkspaceWindow.Diff
{
    public enum AnnotateStatus
    {
        NotCalculated,
        Loading,
        Calculated
    }
}
