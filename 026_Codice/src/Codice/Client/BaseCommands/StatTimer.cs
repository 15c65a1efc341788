/*
 * Keeps process-wide profiling totals in static arrays indexed by enum value: milliseconds and hit
 * counts per KnownTimers entry, and summed amounts per KnownAmounts entry. A caller takes GetTime
 * before the work and passes that value to UpdateTimer afterwards. Interlocked calls keep
 * concurrent updates from losing increments. Enable and Disable gate the recording, so when it is
 * off GetTime returns 0 and updates do nothing; Reset sets every total back to zero.
 */
using System;
using System.Threading;

namespace Codice.Client.BaseCommands
{
    public class StatTimer
    {
        /// <summary>
        /// The enum values double as array indexes, and the arrays are sized from the name count,
        /// so the members must keep the default 0..n-1 numbering.
        /// </summary>
        public enum KnownTimers
        {
            timerSolveSelector,
            timerGetWkContent,
            timerUpdWkInfo,
            timerDownload,
            timerGetObjectData,
            timerGetObjectsData,
            timerWrite,
            timerGetContentForPath,
            timerRenames,
            timerMoves,
            timerSetRevisionData,
            timerObtainLocalCO,
            timerDeleteWkRev,
            timerUpdateWkContent,
            timerCheckDirectoryOnDisk,
            timerNotifyUpdated,
            timerGetWkRevForItem,
            timerSetItemAsDeleted,
            timerGetItemHandler,
            timerFileExists,
            timerDirectoryExists,
            timerBigFile,
            timerSmallFile,
            timerGenMessages,
            timerAdjustFile,
            timerCreateWriteFileStream,
            timerUncompressSmall,
            timerUncompressBig,
            timerWriteBig,
            timerWriteSmall,
            timerReadFile,
            timerCompress,
            timerGetCompressType,
            timerDifferences,
            timerMapping,
            timerNewEntries,
            timerOriginalEntries,
            timerTerminalEntries,
            timerObtainAncestors,
            timerReadFiles,
            timerGetFsNodes,
            timerCalcHash,
            timerSetNonReadOnly,
            timerSetReadOnly,
            timerCheckChanged,
            timerChangedCalcHash,
            timerCheckChanges,
            timerPreservedFile,
            timerPreservedCalcHash,
            timerSetItemFSProtection,
            timerTimeStamp,
            timerUpdateProcess,
            timerUpdateContent,
            timerUpdateFile,
            timerUpdateDir,
            timerFinalUpdActions,
            timerSaveWk,
            timerProcessChange,
            timerGetChangeTypes,
            timerGetIgnoredTypes,
            timerGetCloakedTypes,
            timerGetHiddenTypes,
            timerIsBinaryPath,
            timerIsBinaryTypePredictor,
        }

        public enum KnownAmounts
        {
            NumRevisions,
            DownloadedDataSize,
        }

        public static int GetTime()
        {
            if (!mbEnabled)
                return 0;

            // Environment.TickCount is an int that wraps around, but the unchecked subtraction
            // still gives the right elapsed time. For example, a start of 2147483600 and a wrapped
            // end of -2147483596 differ by 100.
            return Environment.TickCount;
        }

        public static int GetElapsedTime(int initialTicks)
        {
            if (!mbEnabled)
                return 0;

            return Environment.TickCount - initialTicks;
        }

        /// <summary>
        /// ticks is the start value from GetTime, not an elapsed time. For example, a start of 1000
        /// with a current count of 1250 adds 250 ms and raises the hit count by 1.
        /// </summary>
        public static void UpdateTimer(KnownTimers timer, int ticks)
        {
            if (!mbEnabled)
                return;

            int index = (int)timer;
            Interlocked.Add(ref mTimers[index], Environment.TickCount - ticks);
            Interlocked.Increment(ref mCounters[index]);
        }

        public static void AddAmount(KnownAmounts amount, long amountValue)
        {
            if (!mbEnabled)
                return;

            Interlocked.Add(ref mAmounts[(int)amount], amountValue);
        }

        /// <summary>
        /// The getters read totals since the last Reset, whether recording is enabled or not.
        /// </summary>
        public static int GetTimer(KnownTimers timer)
        {
            return mTimers[(int)timer];
        }

        public static int GetHitCount(KnownTimers timer)
        {
            return mCounters[(int)timer];
        }

        public static long GetAmount(KnownAmounts amount)
        {
            return mAmounts[(int)amount];
        }

        /// <summary>
        /// Each slot is zeroed on its own, so an update running at the same time can land between
        /// two slots being cleared.
        /// </summary>
        public static void Reset()
        {
            foreach (KnownTimers timer in Enum.GetValues(typeof(KnownTimers)))
            {
                int index = (int)timer;

                Interlocked.Exchange(ref mTimers[index], 0);
                Interlocked.Exchange(ref mCounters[index], 0);
            }

            foreach (KnownAmounts amount in Enum.GetValues(typeof(KnownAmounts)))
                Interlocked.Exchange(ref mAmounts[(int)amount], 0L);
        }

        public static void Enable()
        {
            mbEnabled = true;
        }

        public static void Disable()
        {
            mbEnabled = false;
        }

        readonly static int[] mTimers = new int[
            Enum.GetNames(typeof(KnownTimers)).Length];
        readonly static int[] mCounters = new int[
            Enum.GetNames(typeof(KnownTimers)).Length];
        readonly static long[] mAmounts = new long[
            Enum.GetNames(typeof(KnownAmounts)).Length];

        /// <summary>
        /// Recording starts enabled; Disable must be called to turn the counters off.
        /// </summary>
        static volatile bool mbEnabled = true;
    }
}
