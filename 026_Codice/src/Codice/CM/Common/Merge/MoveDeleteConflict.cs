/*
 * Pairs source and destination differences as a keep-one-side conflict and tells whether the move
 * is on the source side.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class MoveDeleteConflict : KeepSrcDstResolutionConflict
    {
        public MoveDeleteConflict(Difference src, Difference dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        /// <summary>
        /// True when the source is a DiffMoved; the derived MoveSourceDeleteConflict reads false as
        /// meaning the destination holds the move.
        /// </summary>
        public bool IsMoveDelete { get { return mSrcDiff is DiffMoved; } }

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

        public override string GetUnlocalizedName()
        {
            return "MoveDelete";
        }
    }
}
