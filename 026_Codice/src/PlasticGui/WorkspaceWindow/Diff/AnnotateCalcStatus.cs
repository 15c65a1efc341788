/*
 * Holds a file's annotations with their calculation state, starting as not calculated with no
 * annotations.
 */
using Codice.CM.Client.Differences;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class AnnotateCalcStatus
    {
        public TextFile Annotations = null;
        public AnnotateStatus Status = AnnotateStatus.NotCalculated;
    }
}
