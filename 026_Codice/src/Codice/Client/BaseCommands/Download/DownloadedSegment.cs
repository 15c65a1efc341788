namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// One data segment of a revision written to the archive by ArchiveFileDownloader.
    /// </summary>
    public class DownloadedSegment
    {
        public long RevId;
        public ulong Segment;
        public bool Last;
    }
}
