namespace Codice.CM.Common.Replication
{
    /// <summary>
    /// ReplicatedRevisionMerge is a RevisionMerge with foreign keys
    /// </summary>
    [System.Serializable()]
    public class ReplicatedRevisionMerge
    {
        /// <summary>
        /// Merge between two revisions, tied to its link realization by id.
        /// </summary>
        public long SrcRevId;
        public long DstRevId;
        /// <summary>
        /// Merge type stored as a short.
        /// </summary>
        public short Type;
        public long LinkRealId;
    }
} //namespace Codice.CM.Common.Replication
