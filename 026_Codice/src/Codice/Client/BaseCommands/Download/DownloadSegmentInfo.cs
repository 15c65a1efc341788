/*
 * Immutable description of one unit of download work: the file, its segment number, the writer for
 * its data and, for files split into segments, a shared counter.
 */
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Download
{
    public struct DownloadSegmentInfo
    {
        /// <summary>
        /// Sentinel for no work; IsNull tests only File, so any instance with a null file counts as
        /// null.
        /// </summary>
        public static readonly DownloadSegmentInfo NULL =
                new DownloadSegmentInfo(null, 0, null, null);

        public readonly DownloadFileInfo File;
        public readonly ulong Segment;
        public readonly ObjectDataWriter Writer;
        public readonly DownloadSegmentCounter SegmentCounter;

        public bool IsNull { get { return File == null; } }

        public DownloadSegmentInfo(
            DownloadFileInfo file, ulong segment, ObjectDataWriter writer, DownloadSegmentCounter segmentCounter)
        {
            File = file;
            Segment = segment;
            Writer = writer;
            SegmentCounter = segmentCounter;
        }

        /// <summary>
        /// Whole files use segment 0 and no counter; big files pass the segment index and the
        /// counter shared by all their segments.
        /// </summary>
        internal static DownloadSegmentInfo BuildForRawFile(
            DownloadFileInfo fileInfo, ObjectDataWriter writer)
        {
            return new DownloadSegmentInfo(fileInfo, 0, writer, null);
        }

        internal static DownloadSegmentInfo BuildForBigFile(
            DownloadFileInfo fileInfo, ulong segment, ObjectDataWriter writer,
            DownloadSegmentCounter segmentCounter)
        {
            return new DownloadSegmentInfo(fileInfo, segment, writer, segmentCounter);
        }
    }
}
