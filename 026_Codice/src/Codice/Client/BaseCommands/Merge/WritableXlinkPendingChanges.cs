/*
 * Replaces placeholder changesets in merge-result xlinks with real ones. It scans the destination
 * side of delete/change conflicts and of writable xlink conflicts for xlinks whose ChangesetGuid
 * equals Xlink.PENDING_CHANGES_CSET. For each match, the workspace tree handler is asked for the
 * client xlink loaded at that xlink's mount, and its changeset GUID is copied onto the diff. The
 * diffs are changed in place, so the updated GUIDs appear in the merge result itself.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class WritableXlinkPendingChanges
    {
        internal static void RestoreDestinationCsetOnMergeResult(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            MergeResult merges,
            IWorkspaceTreeHandler treeHandler)
        {
            if (merges == null || merges.ResultConflicts == null)
                return;

            List<DiffXlinkChanged> diffsToFix = FindDiffsWithPendingChangesCset(
                merges.ResultConflicts);

            // Without any placeholder diffs, the tree handler is never queried.
            if (diffsToFix.Count == 0)
                return;

            RestoreDestinationCsets(wkInfo, mountId, diffsToFix, treeHandler);
        }

        static List<DiffXlinkChanged> FindDiffsWithPendingChangesCset(
            MergeTreeResult resultConflicts)
        {
            List<DiffXlinkChanged> result = new List<DiffXlinkChanged>();
            DiffXlinkChanged xlinkDiff;

            // Only destination sides that are DiffXlinkChanged count; each element must cast to
            // ChangeDeleteConflict.
            foreach (ChangeDeleteConflict deleteChangeConflict in resultConflicts.DeleteChangeConflicts)
            {
                if (!(deleteChangeConflict.Dst is DiffXlinkChanged))
                    continue;

                xlinkDiff = (DiffXlinkChanged)deleteChangeConflict.Dst;

                if (!HasPendingChangesCset(xlinkDiff))
                    continue;

                result.Add(xlinkDiff);
            }

            foreach (WritableXlinkConflict writableXlinkConflict in resultConflicts.WritableXlinkConflicts)
            {
                // Writable xlink conflicts without a destination side have nothing to fix.
                if (writableXlinkConflict.Dst == null)
                    continue;

                if (!HasPendingChangesCset(writableXlinkConflict.Dst))
                    continue;

                result.Add(writableXlinkConflict.Dst);
            }

            return result;
        }

        static bool HasPendingChangesCset(DiffXlinkChanged xlinkDiff)
        {
            return xlinkDiff.Xlink.ChangesetGuid.Equals(Xlink.PENDING_CHANGES_CSET);
        }

        static void RestoreDestinationCsets(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            List<DiffXlinkChanged> diffsToFix,
            IWorkspaceTreeHandler treeHandler)
        {
            Codice.Client.Commands.Xlinks.ClientXlink clientXlink;

            foreach (DiffXlinkChanged xlinkDiff in diffsToFix)
            {
                // The xlink's mount id combines its GUID with the container mount id, which
                // identifies the xlink loaded in the workspace.
                clientXlink = treeHandler.GetXlinkForMountPointId(
                    wkInfo,
                    MountPointId.BuildForXlink(xlinkDiff.Xlink.GUID, mountId));

                // This overwrites the GUID on the shared Xlink object, so every holder of that
                // xlink sees the change.
                xlinkDiff.Xlink.ChangesetGuid = clientXlink.ChangesetGuid;
            }
        }
    }
}
