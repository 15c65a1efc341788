/*
 * A directory-level conflict between two xlink changes whose resolution never alters the merge
 * result; it is resolved either by flagging it or by supplying the xlink change to apply.
 */
namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class WritableXlinkConflict : DirectoryConflict, IXlinkConflict
    {
        public WritableXlinkConflict(
            DiffXlinkChanged src,
            DiffXlinkChanged dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        public override string GetUnlocalizedName()
        {
            return "WritableXlinkConflict";
        }

        public override bool ResolutionChangesMergeResult()
        {
            return false;
        }

        public bool IsCopyMerge { get { return mDstDiff == null; } }

        public DiffXlinkChanged Src
        {
            get
            {
                return mSrcDiff as DiffXlinkChanged;
            }
        }

        public DiffXlinkChanged Dst
        {
            get
            {
                return mDstDiff as DiffXlinkChanged;
            }
        }

        public void MarkAsResolved()
        {
            bIsResolved = true;
        }

        /// <summary>
        /// Stores the chosen change and marks the conflict resolved in one step, whereas
        /// MarkAsResolved sets the flag without any operation.
        /// </summary>
        public void SetResult(DiffXlinkChanged opToApply)
        {
            mOpToApply = opToApply;
            bIsResolved = true;
        }
    }
}
