/*
 * Holds a conflict between two xlink changes that is settled by keeping the source or the
 * destination, and whose resolution doesn't alter the merge result.
 */
using System;

namespace Codice.CM.Common.Merge
{
    [Serializable]
    public class ReadonlyXlinkConflict : KeepSrcDstResolutionConflict, IXlinkConflict
    {
        public ReadonlyXlinkConflict(DiffXlinkChanged src, DiffXlinkChanged dst)
        {
            mSrcDiff = src;
            mDstDiff = dst;
        }

        public override string GetUnlocalizedName()
        {
            return "XlinkConflict";
        }

        public override bool ResolutionChangesMergeResult()
        {
            return false;
        }

        public DiffXlinkChanged Src
        {
            // The cast yields null if mSrcDiff holds a Difference of another type.
            get { return mSrcDiff as DiffXlinkChanged; }
        }

        public DiffXlinkChanged Dst
        {
            get { return mDstDiff as DiffXlinkChanged; }
        }
    }
}
