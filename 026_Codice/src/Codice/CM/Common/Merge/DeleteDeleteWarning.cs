/*
 * Carries a source and a destination delete difference as a plain warning; unlike the conflict
 * types, it derives from no base and holds no resolution state.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class DeleteDeleteWarning
    {
        public DeleteDeleteWarning(Difference srcDelete, Difference dstDelete)
        {
            this.mSrcDiff = srcDelete;
            this.mDstDiff = dstDelete;
        }

        public Difference SrcDelete
        {
            get
            {
                return mSrcDiff;
            }
        }

        public Difference DstDelete
        {
            get
            {
                return mDstDiff;
            }
        }

        protected Difference mSrcDiff;
        protected Difference mDstDiff;
    }
}
