/*
 * Pairs source and destination differences as a conflict resolved by keeping one side; it adds
 * only a name and read-only accessors to its base.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class LoadedTwiceConflict : KeepSrcDstResolutionConflict
    {
        public LoadedTwiceConflict(Difference src, Difference dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        public override string GetUnlocalizedName()
        {
            return "LoadedTwice";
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
