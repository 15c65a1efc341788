/*
 * Snapshot of update progress: status text, a double progress value and details.
 */
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public struct UpdateProgressData
    {
        public string Status;
        public double ProgressValue;
        public string Details;
    }
}
