/*
 * Pairs the source and destination differences of a conflict that is resolved by keeping one side,
 * and tells from the source's status which direction the conflict runs.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class ChangeDeleteConflict : KeepSrcDstResolutionConflict
    {
        public ChangeDeleteConflict(
            Difference src,
            Difference dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        /// <summary>
        /// False when the source difference is a delete and true for any other status; throws if
        /// the source is null.
        /// </summary>
        public bool IsChangeDelete { get { return mSrcDiff.Status != Difference.DiffNodeStatus.Deleted; } }

        public override string GetUnlocalizedName()
        {
            return "ChangeDelete";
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
    }
}
