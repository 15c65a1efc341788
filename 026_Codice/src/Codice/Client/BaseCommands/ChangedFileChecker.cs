/*
 * Decides whether a workspace file differs from its recorded local info by escalating from cheap
 * checks to a content hash. A missing record counts as changed, and a size mismatch counts as
 * changed. Matching timestamps, compared to the second, count as unchanged. Otherwise a content
 * hash is compared, but only when the caller forces it or the client config enables content
 * checking; without that, a differing timestamp alone counts as changed. The path overload reads
 * size and time from disk, while the FsNode overload uses values already held by the node and also
 * reports whether hashing happened.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public static class ChangedFileChecker
    {
        /// <summary>
        /// The whole check runs inside try/finally so that every early return still records its
        /// elapsed time in the change-check timer.
        /// </summary>
        public static bool IsChanged(FileLocalInfo wkLocalInfo, string path, bool bForceCheckContent)
        {
            int t = StatTimer.GetTime();

            try
            {
                if (wkLocalInfo == null)
                    return true;

                // Size is tested before the date, so a size mismatch reports a change even when
                // the timestamps agree.
                if (IsSizeChanged(wkLocalInfo.Size, path))
                    return true;

                if (IsSameDate(
                        wkLocalInfo.UtcTimestamp,
                        BaseServices.GetLastWriteTimeUtc(path)))
                    return false;

                if (!bForceCheckContent &&
                    !ClientConfig.Get().CheckFileContentForChanged())
                    return true;

                return !IsSameContent(path, wkLocalInfo.Hash);
            }
            finally
            {
                StatTimer.UpdateTimer(
                    StatTimer.KnownTimers.timerCheckChanged,
                    t);
            }
        }

        public static bool IsChangedFsNode(
            FileLocalInfo wkLocalInfo,
            string path,
            FsNode fsNode,
            bool bForceCheckContent)
        {
            bool dummy;

            return IsFsNodeChangedAndItsContentChecked(
                wkLocalInfo, path, fsNode, bForceCheckContent, out dummy);
        }

        public static bool IsFsNodeChangedAndItsContentChecked(
            FileLocalInfo wkLocalInfo,
            string path,
            FsNode fsNode,
            bool bForceCheckContent,
            out bool bWasContentChecked)
        {
            // The out flag is cleared first so that every early return reports that no hash was
            // computed.
            bWasContentChecked = false;

            if (wkLocalInfo == null)
                return true;

            if (IsSizeChanged(wkLocalInfo.Size, fsNode.Size, fsNode.IsSymlink))
                return true;

            if (IsSameDate(wkLocalInfo.UtcTimestamp, fsNode.LastModifiedUtc))
                return false;

            if (!bForceCheckContent &&
                !ClientConfig.Get().CheckFileContentForChanged())
                return true;

            // Set just before hashing, so callers can tell a hash-based verdict from a size- or
            // date-based one.
            bWasContentChecked = true;

            return !IsSameContent(path, wkLocalInfo.Hash);
        }

        /// <summary>
        /// The config flag is checked before CalcFileSize, so no size is read from disk when size
        /// checking is disabled; Platform.IsSymlink is only consulted once the sizes differ.
        /// </summary>
        static bool IsSizeChanged(long wkSize, string path)
        {
            if (IsSuspiciousSize(wkSize))
                return false;

            if (!ClientConfig.Get().CheckRevisionMetadataSize())
                return false;

            long size = BaseServices.CalcFileSize(path, true);

            if (wkSize == size)
                return false;

            return !Platform.IsSymlink(path);
        }

        /// <summary>
        /// Unlike the path overload, sizes are compared first and the config flag is read last,
        /// because the local size is already known from the node.
        /// </summary>
        static bool IsSizeChanged(
            long wkSize,
            long localSize,
            bool bIsSymlink)
        {
            if (IsSuspiciousSize(wkSize))
                return false;

            if (wkSize == localSize)
                return false;

            if (bIsSymlink)
                return false;

            return ClientConfig.Get().CheckRevisionMetadataSize();
        }

        /// <summary>
        /// Hashing time is recorded in its own timer, separate from the overall change-check timer,
        /// and the hashes are compared as exact strings.
        /// </summary>
        internal static bool IsSameContent(string path, string hash)
        {
            int t = StatTimer.GetTime();
            string hashLocal = BaseServices.CalcHashCode(path);
            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerChangedCalcHash,
                t);

            return hashLocal.Equals(hash);
        }

        /// <summary>
        /// Both times are rebuilt without their sub-second part, so 10:00:05.300 and 10:00:05.900
        /// match, but 10:00:05.999 and 10:00:06.001 do not.
        /// </summary>
        static bool IsSameDate(
            DateTime wkTimeUtc,
            DateTime fsTimeUtc)
        {
            DateTime dateWk = new DateTime(
                wkTimeUtc.Year,
                wkTimeUtc.Month,
                wkTimeUtc.Day,
                wkTimeUtc.Hour,
                wkTimeUtc.Minute,
                wkTimeUtc.Second,
                0,
                DateTimeKind.Utc);

            DateTime dateFs = new DateTime(
                fsTimeUtc.Year,
                fsTimeUtc.Month,
                fsTimeUtc.Day,
                fsTimeUtc.Hour,
                fsTimeUtc.Minute,
                fsTimeUtc.Second,
                0,
                DateTimeKind.Utc);

            return dateWk.Equals(dateFs);
        }

        /// <summary>
        /// A recorded size of -1 turns off size comparison in both IsSizeChanged overloads, leaving
        /// the verdict to the date and hash checks.
        /// </summary>
        static bool IsSuspiciousSize(long size)
        {
            return size == -1;
        }
    }
}
