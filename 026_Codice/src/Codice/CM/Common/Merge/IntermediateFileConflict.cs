/*
 * Adds a result revision, set after construction, to a file conflict built either from another
 * conflict's two sides or from two changed differences.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class IntermediateFileConflict : FileConflict
    {
        /// <summary>
        /// Reuses only Src and Dst; the given conflict's Composed link is not carried over.
        /// </summary>
        public IntermediateFileConflict(FileConflict conflict)
            : base(conflict.Src, conflict.Dst)
        {
        }

        public IntermediateFileConflict(
            DiffChanged src,
            DiffChanged dst)
            : base(src, dst)
        {
        }

        public void SetResultRevision(RevisionInfo result)
        {
            mResultRevision = result;
        }

        public RevisionInfo ResultRevision { get { return mResultRevision; } }

        RevisionInfo mResultRevision;
    }
}
