/*
 * Records, for each mount of a merge, the repository, changesets, destination branch, xlink and
 * cloaked info used there, keyed by mount id. Build adds the top mount from the MergeSource. It
 * then walks the writable xlink conflicts of the MergeResult recursively, adding one entry per
 * nested xlink with data from that conflict's own merge source and with cloaked info derived from
 * its parent's. Get answers lookups by mount id.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    public class MergeSourceByMount
    {
        public class Data
        {
            public RepositoryInfo RepInfo;
            public Xlink Xlink;
            public long SourceChangesetId;
            public long DestinationChangesetId;
            public long DestinationBranchId;
            public MergeCloakedInfo CloakedInfo;
        }

        /// <summary>
        /// Filled only by Build, with one entry per mount id. Add throws ArgumentException if two
        /// xlink conflicts yield the same id under one parent.
        /// </summary>
        Dictionary<MountPointId, Data> mMounts =
            new Dictionary<MountPointId, MergeSourceByMount.Data>();

        public static MergeSourceByMount Build(
            MountPointId mountId,
            MergeSource mergeSource,
            MergeResult mergeResult)
        {
            //When we get a new source with xlinks we build the mounts dictionary and then pass that data 
            //to the MergeXlinkProcessor to read them when assigning the source to them, storing or reading

            MergeSourceByMount mountsByMergeSourceInfo = new MergeSourceByMount();
            // The top mount's entry has no Xlink; only nested mounts record one.
            mountsByMergeSourceInfo.mMounts.Add(
                mountId,
                new Data()
                {
                    RepInfo = mergeSource.repInfo,
                    SourceChangesetId = mergeSource.srcCsetId,
                    DestinationChangesetId = mergeSource.dstCsetId,
                    DestinationBranchId = mergeSource.dstBrId,
                    CloakedInfo = mergeSource.CloakedInfo
                }
            );

            // Without conflicts there are no nested mounts, so only the top entry is kept.
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return mountsByMergeSourceInfo;

            WalkXlinks(
                mountId,
                mergeResult.ResultConflicts.WritableXlinkConflicts,
                mountsByMergeSourceInfo.mMounts,
                mergeSource.CloakedInfo);

            return mountsByMergeSourceInfo;
        }

        /// <summary>
        /// Returns null for a mount that Build did not record.
        /// </summary>
        public Data Get(MountPointId mountId)
        {
            Data data;
            if (!mMounts.TryGetValue(mountId, out data))
                return null;

            return data;
        }

        static void WalkXlinks(
            MountPointId parentMountId,
            MergeConflictArray xlinkConflicst,
            Dictionary<MountPointId, Data> mounts,
            MergeCloakedInfo parentCloakedInfo)
        {
            foreach (ClientWritableXlinkConflict conflict in xlinkConflicst)
            {
                // collect NOW all info for parent
                MountPointId innerMountId = MountPointId.BuildForXlink(
                    GetXlinkIdFromConflict(conflict),
                    parentMountId);

                // Cloaked info is derived from the parent's, so each level's value depends on the
                // whole chain above it.
                MergeCloakedInfo innerCloakedInfo =
                    WritableXlinkConflictResolver.GetMountCloakedInfo(
                        conflict, parentCloakedInfo);

                // The entry is added even when the conflict has no nested result. Its Xlink always
                // comes from Src, while the id may come from Dst.
                mounts.Add(
                    innerMountId,
                    new Data()
                    {
                        RepInfo = conflict.XlinkMergeSource.repInfo,
                        SourceChangesetId = conflict.XlinkMergeSource.srcCsetId,
                        DestinationChangesetId = conflict.XlinkMergeSource.dstCsetId,
                        DestinationBranchId = conflict.XlinkMergeSource.dstBrId,
                        Xlink = conflict.Src.Xlink,
                        CloakedInfo = innerCloakedInfo
                    }
                    );

                // Recursion stops for this conflict only; its siblings are still walked.
                if (conflict.XlinkMergeResult == null ||
                    conflict.XlinkMergeResult.ResultConflicts == null)
                    continue;

                WalkXlinks(
                    innerMountId,
                    conflict.XlinkMergeResult.ResultConflicts.WritableXlinkConflicts,
                    mounts,
                    innerCloakedInfo);
            }
        }

        /// <summary>
        /// Uses Src for copy merges and Dst otherwise, the same choice
        /// CompleteFindMergeWithPendingIncomingFileConflicts makes, so mount ids built from it
        /// agree.
        /// </summary>
        static Guid GetXlinkIdFromConflict(WritableXlinkConflict wXlinkConflict)
        {
            return wXlinkConflict.IsCopyMerge ?
                wXlinkConflict.Src.Xlink.GUID :
                wXlinkConflict.Dst.Xlink.GUID;
        }
    }
}
