/*
 * Holds the two sides of a file-level merge conflict, derives the base revision from whichever
 * side exists, and can link to one further composed file conflict.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class FileConflict : MergeConflict
    {
        public FileConflict(
            Difference src,
            Difference dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        public Difference Src
        {
            get
            {
                return mSrcDiff;
            }
        }

        public Difference Dst
        {
            get
            {
                return mDstDiff;
            }
        }

        /// <summary>
        /// The source's Base wins whenever the source exists, even if that Base is null; the
        /// destination is consulted only when the source is absent.
        /// </summary>
        public RevisionInfo Base
        {
            get
            {
                if (mSrcDiff != null)
                    return mSrcDiff.Base;

                if (mDstDiff != null)
                    return mDstDiff.Base;

                return null;
            }
        }

        /// <summary>
        /// Requires a destination difference; with a null one the call throws.
        /// </summary>
        public void SetDestinationRevisionInfo(RevisionInfo revInfo)
        {
            mDstDiff.SetRevisionInfo(revInfo);
        }

        public void SetComposedConflict(FileConflict conflict)
        {
            mComposed = conflict;
        }

        public FileConflict Composed { get { return mComposed; } }

        FileConflict mComposed;
    }
}
