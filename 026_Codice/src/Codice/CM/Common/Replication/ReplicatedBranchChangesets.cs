namespace Codice.CM.Common.Replication
{
    /// <summary>
    /// Queried changesets per branch with its merges and close changeset
    /// </summary>
    [System.Serializable()]
    public class ReplicatedBranchChangesets
    {
        /// <summary>
        /// Changesets of one branch with their merge links. ParentChangeset is the changeset the
        /// branch starts from.
        /// </summary>
        public ReplicatedChangesetInfo[] ChangesetsOnBranch;
        public MergeLink[] MergeLinks;
        public ReplicatedChangesetInfo ParentChangeset;
    }

    /// <summary>
    /// Free of foreign keys changeset
    /// </summary>
    [System.Serializable()]
    public class ReplicatedChangesetInfo : ChangesetInfo
    {
        /// <summary>
        /// The parent is referenced by GUID instead of a database id, so it can be resolved on the
        /// destination server.
        /// </summary>
        public System.Guid ParentGUID;
    }
} //namespace Codice.CM.Common.Replication
