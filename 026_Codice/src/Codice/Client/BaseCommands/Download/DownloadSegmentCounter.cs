/*
 * Keeps thread-safe tallies of a big file's segments: Interlocked increments let download threads
 * record downloaded and missing segments, and HasMissing reports whether any segment was missing.
 */
using System.Threading;

namespace Codice.Client.BaseCommands.Download
{
    public class DownloadSegmentCounter
    {
        internal bool HasMissing()
        {
            return mNumMissingSegments > 0;
        }

        internal int IncrementMissing()
        {
            return Interlocked.Increment(ref mNumMissingSegments);
        }

        internal int IncrementDownloaded()
        {
            return Interlocked.Increment(ref mNumDownloadedSegment);
        }

        volatile int mNumDownloadedSegment = 0;
        volatile int mNumMissingSegments = 0;
    }
}
