/*
 * Progress display for an update. It is shown as cancelable or not, refreshed with progress
 * snapshots, then closed with EndProgress.
 */
using System.Windows.Forms;

using Codice.Client.BaseCommands;
using Codice.Utils;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public interface IUpdateProgress
    {
        void ShowNoCancelableProgress();
        void ShowCancelableProgress();

        void RefreshProgress(
            UpdateProgress updateProgress,
            UpdateProgressData updateProgressData);

        void EndProgress();
    }
}
