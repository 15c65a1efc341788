/*
 * Wraps the clashing source and destination differences of a merge as a conflict that the
 * rename-capable base can resolve, and exposes both sides read-only.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class AddMoveConflict : RenameResolutionConflict
    {
        public AddMoveConflict(
            Difference src,
            Difference dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        /// <summary>
        /// True only when the destination difference is a DiffMoved; any other destination type, or
        /// null, gives false.
        /// </summary>
        public bool IsAddMove { get { return mDstDiff is DiffMoved; } }

        public override string GetUnlocalizedName()
        {
            return "AddMove";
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
