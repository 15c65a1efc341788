/*
 * Immutable data for a pending-conflicts label: the count, two display texts, and a flag derived
 * from the count.
 */
namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public struct PendingConflictsLabelData
    {
        public readonly int PendingConflictsCount;
        public readonly string PendingConflictsOfTotalText;
        public readonly string PendingConflictsLabelText;
        public readonly bool HasPendingConflicts;

        public PendingConflictsLabelData(int pendingConflictsCount,
            string pendingConflictsOfTotalText, string pendingConflictsLabelText)
        {
            PendingConflictsCount = pendingConflictsCount;
            PendingConflictsOfTotalText = pendingConflictsOfTotalText;
            PendingConflictsLabelText = pendingConflictsLabelText;
            // True only for a positive count; zero or a negative count gives false.
            HasPendingConflicts = pendingConflictsCount > 0;
        }
    }
}
