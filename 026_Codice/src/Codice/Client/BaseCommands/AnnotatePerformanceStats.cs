/*
 * Controls and reports the annotate timing and size counters kept in the static StatTimer. Init
 * must run before the annotate work, since it resets the counters and turns collection on or off
 * for every caller of StatTimer. PrintStats then writes the counters through the notifier,
 * choosing the directory or file set of lines. Nothing is printed when stats were disabled at
 * construction, and a null notifier silently drops every line.
 */
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    internal class AnnotatePerformanceStats
    {
        /// <summary>
        /// The flag is fixed here and decides both whether Init enables StatTimer and whether
        /// PrintStats writes anything.
        /// </summary>
        internal AnnotatePerformanceStats(
            ICmdNotifier notifier, 
            bool bAreStatsEnabled)
        {
            mNotifier = notifier;
            mbAreStatsEnabled = bAreStatsEnabled;
        }

        internal void Init()
        {
            // Reset runs in both branches, so a disabled run still clears values left from an
            // earlier one.
            StatTimer.Reset();

            if (mbAreStatsEnabled)
            {
                StatTimer.Enable();
            }
            else
                StatTimer.Disable();
        }

        internal void PrintStats(bool bIsDirectory)
        {
            // Returning here means no counter is read or formatted when stats are off.
            if (!mbAreStatsEnabled)
                return;

            WriteStats(bIsDirectory);
        }

        void WriteStats(
            bool bIsDirectory)
        {
            // Each line starts with '+'; extra spaces after it indent sub-timers under their
            // parent, as in the big and small file breakdown below the total download time.
            NotifyMessage(string.Format("+Num processed revisions {0}",
                StatTimer.GetAmount(StatTimer.KnownAmounts.NumRevisions)));
            NotifyMessage(string.Format("+Obtain ancestors {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerObtainAncestors)));

            if (bIsDirectory)
            {
                // In directory mode DownloadedDataSize counts listed children and
                // timerGetObjectData times directory listings; in file mode the same amount is
                // bytes and the same timer is shown as big file download.
                NotifyMessage(string.Format("+Downloaded data {0} children",
                    StatTimer.GetAmount(StatTimer.KnownAmounts.DownloadedDataSize)));
                NotifyMessage(string.Format("+Downloaded directories {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerGetObjectData)));
            }
            else
            {
                NotifyMessage(string.Format("+Downloaded data {0} bytes",
                    StatTimer.GetAmount(StatTimer.KnownAmounts.DownloadedDataSize)));
                NotifyMessage(string.Format("+Download files time {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerDownload)));
                NotifyMessage(string.Format("+  Big files {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerBigFile)));
                // Hit counts are printed only for big file download and uncompress; other timers
                // show milliseconds alone.
                NotifyMessage(string.Format("+    Big files download {0} ms. {1} times",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerGetObjectData),
                    StatTimer.GetHitCount(StatTimer.KnownTimers.timerGetObjectData)));
                NotifyMessage(string.Format("+    Big files uncompress {0} ms. {1} times",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerUncompressBig),
                    StatTimer.GetHitCount(StatTimer.KnownTimers.timerUncompressBig)));
                NotifyMessage(string.Format("+    Big files write {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerWriteBig)));
                NotifyMessage(string.Format("+  Small file {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerSmallFile)));
                NotifyMessage(string.Format("+    Small files download {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerGetObjectsData)));
                NotifyMessage(string.Format("+    Small files uncompress {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerUncompressSmall)));
                NotifyMessage(string.Format("+    Small files write {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerWriteSmall)));
                NotifyMessage(string.Format("+Read files time {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerReadFile)));
            }

            NotifyMessage(string.Format("+Calculate differences {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerDifferences)));

            if (!bIsDirectory)
            {
                // timerNewEntries, timerOriginalEntries and timerTerminalEntries are used in both
                // modes; only the wording changes between lines and entries.
                NotifyMessage(string.Format("+Calculate mapping {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerMapping)));
                NotifyMessage(string.Format("+Calculate new lines {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerNewEntries)));
                NotifyMessage(string.Format("+Calculate original lines {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerOriginalEntries)));
                NotifyMessage(string.Format("+Calculate terminal lines {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerTerminalEntries)));
            }
            else
            {
                NotifyMessage(string.Format("+Calculate new entries {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerNewEntries)));
                NotifyMessage(string.Format("+Calculate original entries {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerOriginalEntries)));
                NotifyMessage(string.Format("+Calculate terminal entries {0} ms",
                    StatTimer.GetTimer(StatTimer.KnownTimers.timerTerminalEntries)));
            }

            // The empty message ends the block, separating it from later output.
            NotifyMessage(string.Empty);
        }

        void NotifyMessage(string message)
        {
            // A missing notifier is allowed and simply turns every message into a no-op.
            if (mNotifier == null)
                return;

            mNotifier.NotifyMessage(message);
        }

        ICmdNotifier mNotifier;

        bool mbAreStatsEnabled;
    }
}
