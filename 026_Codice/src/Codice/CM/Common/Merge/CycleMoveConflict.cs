/*
 * Pairs two move differences, one from each merge side, as a conflict resolved by keeping one
 * side.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class CycleMoveConflict : KeepSrcDstResolutionConflict
    {
        public CycleMoveConflict(DiffMoved src, DiffMoved dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        public override string GetUnlocalizedName()
        {
            return "CycleMove";
        }

        /// <summary>
        /// The as-cast gives null rather than throwing if the stored difference is not a DiffMoved.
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
