/*
 * Serializable merge outcome holding the ancestor changeset ids, a status, a conflict tree and any
 * virtual ancestors.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common
{
    [Serializable]
    public sealed class MergeResult
    {
        public long[] AncestorCsetIds;
        public MergeResultStatus ResultStatus;
        public MergeTreeResult ResultConflicts;

        public List<VirtualAncestor> VirtualAncestors;
    }

    /// <summary>
    /// Records the source and destination changesets, the ancestor used and the Bases array.
    /// </summary>
    [Serializable]
    public class VirtualAncestor
    {
        public long Id;
        public long SrcChangeset;
        public long DstChangeset;
        public long UsedAncestor;
        public long[] Bases;
    }
}
