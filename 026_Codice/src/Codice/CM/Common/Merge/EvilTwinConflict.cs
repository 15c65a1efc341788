/*
 * Pairs source and destination differences as a conflict that the base class can settle by keeping
 * one side or by renaming the destination.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class EvilTwinConflict : RenameResolutionConflict
    {
        public EvilTwinConflict(
            Difference src,
            Difference dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        /// <summary>
        /// True when the source difference is a DiffMoved rather than any other difference type.
        /// </summary>
        public bool IsMovedEvilTwin { get { return mSrcDiff is DiffMoved; } }

        public override string GetUnlocalizedName()
        {
            return "EvilTwin";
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
