/*
 * Contract the workspace window offers to other code: refreshing views, updating the title,
 * checking for a running operation, driving update, checkin, replication and generic progress, and
 * asking for an encryption password for a server.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands.CheckIn;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication;

using BuildProgressSpeedAndRemainingTime =
    Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;

using Codice.CM.Common.Replication;
using PlasticGui.Configuration.CloudEdition;

namespace PlasticGui
{
    public interface IWorkspaceWindow
    {
        void RefreshView(ViewType viewType);
        void RefreshWorkingObjectViews(ViewType viewType, WorkingObjectInfo workingObjectInfo);

        void UpdateTitle();

        bool CheckOperationInProgress();

        /// <summary>
        /// Update, checkin and replication progress each have a start member and a matching End
        /// member; replication refreshes also report current and total counts.
        /// </summary>
        void ShowUpdateProgress(string title, UpdateNotifier notifier);
        void EndUpdateProgress();

        void ShowCheckinProgress();
        void EndCheckinProgress();

        /// <summary>
        /// This ProgressData is the one nested in the aliased BuildProgressSpeedAndRemainingTime
        /// type.
        /// </summary>
        void RefreshCheckinProgress(
            CheckinStatus checkinStatus,
            BuildProgressSpeedAndRemainingTime.ProgressData progressState);

        bool HasCheckinCancelled();

        void ShowReplicationProgress(IReplicationOperation replicationOperation);

        void RefreshReplicationProgress(
            BranchReplicationData replicationData,
            ReplicationStatus replicationStatus,
            int current,
            int total);

        void EndReplicationProgress(ReplicationStatus replicationStatus);

        /// <summary>
        /// ShowProgress has a parameterless form and one taking an IProgressOperation, which
        /// declares Retry and Close.
        /// </summary>
        void ShowProgress();
        void ShowProgress(IProgressOperation progressOperation);
        void RefreshProgress(ProgressData progressData);
        void EndProgress();

        EncryptionConfigurationDialogData RequestEncryptionPassword(string server);
    }
}
