/*
 * Serializable link between source and destination revision ids, with its MergeChangeType and
 * link.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class RevisionMerge
    {
        public long SrcRevId;
        public long DstRevId;

        public MergeChangeType Type;

        public MergeLinkRealizationInfo Link;
    }
}
