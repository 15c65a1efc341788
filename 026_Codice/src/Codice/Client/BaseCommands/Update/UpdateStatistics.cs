/*
 * Gathers timing figures for one update through the shared static StatTimer and prints them as a
 * text report. Start must run before the timed work, because it resets every timer and then
 * enables or disables collection. Finish records the total ticks of the whole process, prints the
 * report only when statistics were requested, and disables the timer. The report reads figures
 * from many named timers and counters and formats them into indented lines, where deeper
 * indentation marks a sub-step of the line above.
 */
using System.Text;

using Codice.Client.Commands;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Update
{
    internal static class UpdateStatistics
    {
        /// <summary>
        /// Reset runs before Enable or Disable, so figures left by an earlier update never leak
        /// into this one, even when statistics are off.
        /// </summary>
        internal static void Start(bool bShowStats)
        {
            StatTimer.Reset();

            if (bShowStats)
            {
                StatTimer.Enable();
            }
            else StatTimer.Disable();
        }

        /// <summary>
        /// The total ticks go into timerUpdateProcess before printing, so the "Update process" line
        /// can show them. StatTimer is disabled on every exit, whether or not statistics were
        /// shown.
        /// </summary>
        internal static void Finish(ICmdNotifier notifier, bool bShowStats, int ticks)
        {
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerUpdateProcess, ticks);

            if (bShowStats)
                PrintStatistics(notifier);

            StatTimer.Disable();
        }

        /// <summary>
        /// The same text goes to the notifier and to the debug log. A null notifier throws
        /// NullReferenceException here, but only when bShowStats is true.
        /// </summary>
        static void PrintStatistics(ICmdNotifier notifier)
        {
            string strFinalStats = GetStatisticsString();

            notifier.NotifyMessage(strFinalStats);
            mLog.Debug(strFinalStats);
        }

        /// <summary>
        /// Builds two sections. The first lists phases with their sub-steps indented beneath them.
        /// After a blank line, the second breaks down the overall update process and repeats the
        /// SolveSelector, WorkspaceContent and Obtain CO timers under it.
        /// </summary>
        static string GetStatisticsString()
        {
            StringBuilder stats = new StringBuilder();

            // Every figure in this report is read from StatTimer. A timer that never ran in this
            // update shows whatever value StatTimer reports after the reset in Start.
            stats.AppendFormat(
                "SolveSelector {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSolveSelector));
            stats.AppendFormat(
                "Obtain WorkspaceContent {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetWkContent));
            stats.AppendFormat("Download time {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerDownload));
            // Two-space indentation marks big-file handling as part of the download time, and the
            // four-space lines below it as parts of big-file handling.
            stats.AppendFormat("  Big files {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerBigFile));
            // Big-file download reads timerGetObjectData and prints both time and hit count.
            // Small-file download reads timerGetObjectsData and prints time only.
            stats.AppendFormat(
                "    Big files download {0} ms. {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetObjectData),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerGetObjectData));
            stats.AppendFormat(
                "    Big files uncompress {0} ms. {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUncompressBig),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerUncompressBig));
            stats.AppendFormat("    Big files write {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerWriteBig));
            // The small-file block mirrors the big-file one, but only its uncompress and write
            // timers are separate entries.
            stats.AppendFormat("  Small file {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSmallFile));
            stats.AppendFormat("    Small files download {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetObjectsData));
            stats.AppendFormat("    Small files uncompress {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUncompressSmall));
            stats.AppendFormat("    Small files write {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerWriteSmall));
            // This line prints a data size rather than a time, turning the byte amount into text
            // through BaseServices.GetFileSizeStr.
            stats.AppendFormat("  Total downloaded data size {0}\n",
                BaseServices.GetFileSizeStr(
                    StatTimer.GetAmount(StatTimer.KnownAmounts.DownloadedDataSize)));
            // Adds the big and small uncompress figures together. For example, 300 ms over 4 hits
            // plus 120 ms over 10 hits prints "420 ms. 14 times".
            stats.AppendFormat("  Total uncompress {0} ms. {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUncompressBig) +
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUncompressSmall),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerUncompressBig) +
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerUncompressSmall));
            // File-stream creation, checkout protection and workspace content updates follow, each
            // printed as a plain time with no hit count.
            stats.AppendFormat(
                "  Total write time to open stream {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerWrite));
            stats.AppendFormat(
                "  Create File Streams {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerCreateWriteFileStream));
            stats.AppendFormat(
                "  Protect CO {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSetRevisionData));
            stats.AppendFormat(
                "  Update wk content {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdateWkContent));
            // Adjust file heads the four attribute steps below it, which print both time and hit
            // count.
            stats.AppendFormat("  Adjust file {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerAdjustFile));
            stats.AppendFormat(
                "    Set non read only {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSetNonReadOnly),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerSetNonReadOnly));
            stats.AppendFormat(
                "    Set read only {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSetReadOnly),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerSetReadOnly));
            stats.AppendFormat(
                "    Set Item FSProtection {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSetItemFSProtection),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerSetItemFSProtection));
            stats.AppendFormat("    Set TimeStamp {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerTimeStamp),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerTimeStamp));
            // From here the lines return to the top level, each a separate phase of the update.
            stats.AppendFormat("Gen messages {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGenMessages));
            // A single timer covers all three directory operations named in the label.
            stats.AppendFormat(
                "Check dir on disk (DirectoryExists + CorrectPathCase + CreateDirectory) {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerCheckDirectoryOnDisk));
            stats.AppendFormat("Print info {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerNotifyUpdated));
            stats.AppendFormat("Obtain CO {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerObtainLocalCO));
            // Workspace revision updates and deletes print both time and count, and item and path
            // content lookups print time only.
            stats.AppendFormat(
                "Update wk revs {0} ms. {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdWkInfo),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerUpdWkInfo));
            stats.AppendFormat("Delete wkrev {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerDeleteWkRev),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerDeleteWkRev));
            stats.AppendFormat("Get content for item {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetWkRevForItem));
            stats.AppendFormat("Get content for path {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetContentForPath));
            stats.AppendFormat("Renames {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerRenames));
            stats.AppendFormat("Moves {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerMoves));
            stats.AppendFormat("Set item as deleted {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSetItemAsDeleted));
            stats.AppendFormat("Get item handler {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetItemHandler));
            // The two existence checks report how often they ran, since their count matters as
            // much as their time.
            stats.AppendFormat(
                "FileExists check {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerFileExists),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerFileExists));
            stats.AppendFormat(
                "DirectoryExist check {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerDirectoryExists),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerDirectoryExists));
            stats.AppendFormat(
                "GetfsNodes + build PathResolver {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetFsNodes));
            // The ChangedCalcHash figure is indented as part of CheckChanged, so hashing time is
            // counted within the change check.
            stats.AppendFormat(
                "CheckChanged {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerCheckChanges),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerCheckChanges));
            stats.AppendFormat(
                "  ChangedCalcHash {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerChangedCalcHash),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerChangedCalcHash));

            // A plain header with no figures introduces the two preserved-file lines below it.
            stats.Append("File preserved:\n");
            stats.AppendFormat(
                "  PreservedCalcHash {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerPreservedCalcHash),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerPreservedCalcHash));
            stats.AppendFormat(
                "  PreservedFile {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerPreservedFile),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerPreservedFile));

            // This blank separator uses Environment.NewLine, while every other line ends with a
            // literal "\n".
            stats.Append(System.Environment.NewLine);

            // timerUpdateProcess holds the ticks passed to Finish. The lines indented under it
            // repeat figures already printed in the first section.
            stats.AppendFormat("Update process {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdateProcess));
            stats.AppendFormat(
                "    SolveSelector {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSolveSelector));
            stats.AppendFormat(
                "    Obtain WorkspaceContent {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetWkContent));
            stats.AppendFormat(
                "    Obtain CO {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerObtainLocalCO));
            // Update content is split into file and directory updates, each with its time and hit
            // count.
            stats.AppendFormat(
                "  Update content {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdateContent));
            stats.AppendFormat(
                "    Update files {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdateFile),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerUpdateFile));
            stats.AppendFormat(
                "    Update directories {0} ms, {1} times\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdateDir),
                StatTimer.GetHitCount(StatTimer.KnownTimers.timerUpdateDir));
            // Final actions and saving the workspace close the breakdown at the same indentation
            // as Update content.
            stats.AppendFormat(
                "  Final actions {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerFinalUpdActions));
            stats.AppendFormat(
                "  Save workspace {0} ms\n",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSaveWk));

            return stats.ToString();
        }

        /// <summary>
        /// Shares the "Update" logger name used by UpdatePreconditionsChecker.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
