/*
 * Builds texts and statuses for the branch replication dialogs. Titles depend on the replication
 * type: pull and push name the branch, pull remote uses a fixed text, and any other type gets an
 * empty string.
 */
#region

using Codice.CM.Common;
using Codice.CM.Common.Replication;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public static class ReplicationDialogs
    {
        public static string GetReplicationDialogTitle(
            ReplicationType type, BranchInfo branch)
        {
            switch(type)
            {
                case ReplicationType.Pull:
                    return string.Format(PlasticLocalization.GetString(
                        PlasticLocalization.Name.PullBranch), branch.Name);

                case ReplicationType.PullRemote:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.PullRemoteBranch);

                case ReplicationType.Push:
                    return string.Format(PlasticLocalization.GetString(
                        PlasticLocalization.Name.PushBranch), branch.Name);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a finished status at 100 percent, for use when the operation is reported as
        /// complete.
        /// </summary>
        public static ReplicationStatus BuildOperationFinishedProgress()
        {
            return new ReplicationStatus
                {
                    Status = EnumReplicationStatus.OperationFinished,
                    Progress = 100
                };
        }

        /// <summary>
        /// Push titles show the branch name and the destination repository spec. Any other type is
        /// worded as a pull and shows the branch name joined to the source spec with @.
        /// </summary>
        public static string GetProgressTitle(
            BranchReplicationData data)
        {
            if (data.Type == ReplicationType.Push)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProgressPushingBranch,
                    data.BranchInfo.Name, data.DestinationRepSpec.ToString());
            }

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ProgressPullingBranch,
                data.BranchInfo.Name + "@" + data.SourceRepSpec.ToString());
        }
    }
}
