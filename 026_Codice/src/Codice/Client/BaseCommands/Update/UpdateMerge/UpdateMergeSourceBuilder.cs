/*
 * Assembles the MergeSource that an update merge uses between a source and a destination changeset
 * on one mount point. It pairs the repository info resolved from the mount's spec with the
 * workspace's local changes under that mount.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Update.UpdateMerge
{
    internal static class UpdateMergeSourceBuilder
    {
        internal static MergeSource Build(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            long srcCsetId,
            long dstCsetId)
        {
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

            // Reads the local changes for this mount through the workspace tree handler. A null
            // result leaves wkChanges null in the source.
            Codice.CM.Common.Tree.ChangedNode wkChanges = ForMountPoint.GetWkChanges(
                wkInfo,
                mount,
                CmConnection.Get().GetWorkspaceTreeHandler());

            // The changes travel serialized, as OperationsHandler sends them for a merge.
            return new MergeSource
            {
                dstCsetId = dstCsetId,
                srcCsetId = srcCsetId,
                wkChanges = wkChanges == null ? null :
                    new Codice.CM.Common.Serialization.SerializedTreeChangedNode(
                        repInfo.Id, wkChanges, false),
                repInfo = repInfo,
                PreviousSolvedConflicts = null
            };
        }
    }
}
