/*
 * Keeps running totals of tracked file sizes and splits the files into small and big counts at 50
 * KB (51200 bytes).
 */
namespace Codice.Utils
{
    public class RevisionsBySize
    {
        public int SmallRevsCount { get { return mSmallRevsCount; } }
        public int BigRevsCount { get { return mBigRevsCount; } }

        public int TotalRevsCount
        {
            get { return mSmallRevsCount + mBigRevsCount; }
        }

        public long TotalSize { get { return mTotalSize; } }

        public void TrackFile(long size)
        {
            // Empty files are ignored completely: they count as neither small nor big and add
            // nothing to TotalSize.
            if (size == 0)
                return;

            mTotalSize += size;

            // The limit is exclusive: 51199 bytes counts as small, and 51200 bytes counts as big.
            if (size < SMALL_SIZE_LIMIT)
            {
                mSmallRevsCount++;
                return;
            }

            mBigRevsCount++;
        }

        int mSmallRevsCount = 0;
        int mBigRevsCount = 0;
        long mTotalSize = 0;
        const int SMALL_SIZE_LIMIT = 50 * 1024;
    }
}
