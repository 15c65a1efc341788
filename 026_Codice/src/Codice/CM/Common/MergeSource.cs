/*
 * Serializable merge request bundling options, repository, source and destination changesets,
 * destination branch, pending merge links, workspace changes, previously solved conflicts and
 * cloaking settings.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    [Serializable]
    public class MergeSource
    {
        public MergeOptions mergeOptions;
        public RepositoryInfo repInfo;
        public long srcCsetId;
        public long dstCsetId;
        public long dstBrId;
        public Codice.CM.Common.Serialization.SerializedPendingMergeLinks pendingMergeLinks;
        public Codice.CM.Common.Serialization.SerializedTreeChangedNode wkChanges;
        public Codice.CM.Common.Serialization.MergeConflictArray PreviousSolvedConflicts;
        public MergeCloakedInfo CloakedInfo;
        /// <summary>
        /// Stays -1 unless the caller sets an ancestor changeset id.
        /// </summary>
        public long ancestorCsetId = -1;
    }

    /// <summary>
    /// Groups the cloaked rules with their options and a mount path.
    /// </summary>
    [Serializable]
    public class MergeCloakedInfo
    {
        public List<string> CloakedRules;
        public CloakedOptions Options;
        public string MountPath;
    }
}
