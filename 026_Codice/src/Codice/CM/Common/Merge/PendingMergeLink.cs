/*
 * Holds a base changeset id, a source changeset id and a merge type, all set only in the
 * constructor, plus an optional array of revision merges that can be set later. Equality and
 * hashing use only the first three, so two links whose revision merges differ still compare equal.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class PendingMergeLink
    {
        public long BaseChangesetId { get { return mBaseChangesetId; } }
        public long SourceChangesetId { get { return mSourceChangesetId; } }
        public MergeType MergeType { get { return mMergeType; } }

        public MergeChange[] RevisionMerges { get; set; }

        public bool HasRevisionMerges
        {
            // A null array and an empty array both count as having no revision merges.
            get { return RevisionMerges != null && RevisionMerges.Length > 0; }
        }

        public PendingMergeLink(long baseCsetId, long sourceCsetId, MergeType mergeType)
        {
            mBaseChangesetId = baseCsetId;
            mSourceChangesetId = sourceCsetId;
            mMergeType = mergeType;
        }

        public PendingMergeLink(
            long baseCsetId,
            long sourceCsetId,
            MergeType mergeType,
            MergeChange[] revisionMerges) :
            this (baseCsetId, sourceCsetId, mergeType)
        {
            RevisionMerges = revisionMerges;
        }

        public override bool Equals(object obj)
        {
            PendingMergeLink plink = obj as PendingMergeLink;
            if (plink == null)
                return false;

            if (mBaseChangesetId != plink.BaseChangesetId)
                return false;

            if (mSourceChangesetId != plink.SourceChangesetId)
                return false;

            if (mMergeType != plink.MergeType)
                return false;

            return true;
        }

        /// <summary>
        /// Hashes a key built from the same three fields that Equals compares, so equal links
        /// always get equal hashes. Base 10, source 20 and a merge type whose byte value is 1 give
        /// the key 10#20#1.
        /// </summary>
        public override int GetHashCode()
        {
            string key = string.Format("{0}#{1}#{2}", mBaseChangesetId,
                mSourceChangesetId, (byte)mMergeType);

            return key.GetHashCode();
        }

        long mBaseChangesetId;
        long mSourceChangesetId;
        MergeType mMergeType;
    }
}
