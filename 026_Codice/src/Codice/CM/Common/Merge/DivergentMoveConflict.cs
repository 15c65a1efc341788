/*
 * Pairs one move difference from each merge side as a conflict resolved by keeping the source or
 * the destination.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class DivergentMoveConflict : KeepSrcDstResolutionConflict
    {
        public DivergentMoveConflict(DiffMoved src, DiffMoved dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        public override string GetUnlocalizedName()
        {
            return "DivergentMove";
        }

        /// <summary>
        /// Typed view of the stored source; the as-cast returns null instead of throwing if it is
        /// not a DiffMoved.
        /// </summary>
        public DiffMoved Src
        {
            get
            {
                return mSrcDiff as DiffMoved;
            }
        }

        public DiffMoved Dst
        {
            get
            {
                return mDstDiff as DiffMoved;
            }
        }
    }
}
