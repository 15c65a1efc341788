using System;

namespace Codice.CM.Common.Replication
{
    /// <summary>
    /// Realisation of links in changesets
    /// </summary>
    [System.Serializable()]
    public class ReplicatedLinkRealization : RepObjectInfo
    {
        /// <summary>
        /// Links are referenced by database ids instead of object graphs, so the ids must be
        /// resolved on the receiving side.
        /// </summary>
        public Int64 LinkId;

        public long SrcId;

        public long DstId;
    }

    /// <summary>
    /// Replicated attribute realization to be transfered from
    /// server to client or viceversa (using bson)
    /// </summary>
    [System.Serializable()]
    public class ReplicatedAttributeRealization : RepObjectInfo
    {
        /// <summary>
        /// Holds the attribute's id and the source object's id, without the full objects.
        /// </summary>
        public Int64 AttributeId;

        public long SourceObject;

        public string Value;
    }

    /// <summary>
    /// MoveRealization replicated only includes ids of the repo objects
    /// </summary>
    [System.Serializable()]
    public class ReplicatedMoveRealization : RepObjectInfo
    {
        /// <summary>
        /// Only the directory revision ids are kept, not the full RevisionInfo objects.
        /// </summary>
        public long ItemId;

        public long SrcDirRevId;

        public string SrcCMPath;

        public long DstDirRevId;

        public string DstCMPath;
    }
} //namespace Codice.CM.Common.Replication
