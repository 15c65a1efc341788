/*
 * Gives a directory conflict two resolutions, keeping the source or the destination, and either
 * one marks the conflict resolved.
 */
using System;

namespace Codice.CM.Common.Merge
{
    [Serializable]
    public abstract class KeepSrcDstResolutionConflict : DirectoryConflict, IKeepSrcDstResolution
    {
        public virtual void KeepSource()
        {
            bIsResolved = true;
            mOpToApply = mSrcDiff;
            mOpToUndo = mDstDiff;
        }

        public virtual void KeepDestination()
        {
            bIsResolved = true;
            // Clearing both operations is what HasDestinationResolution checks for.
            mOpToApply = null;
            mOpToUndo = null;
        }
    }
}
