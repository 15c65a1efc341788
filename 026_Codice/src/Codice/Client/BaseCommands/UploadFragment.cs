/*
 * One chunk of a file moving through the reader, hasher and upload queues, carrying its revision
 * id, path, total file size, segment number from 0, data buffer and an optional hash provider.
 */
namespace Codice.Client.BaseCommands
{
    internal class UploadFragment
    {
        internal UploadFragment(
            long newRevId,
            string path,
            long totalFileSize,
            CM.Common.ObjectDataInfoWithSize dataInfo,
            HashProvider hashProvider,
            ulong segment)
        {
            Path = path;
            TotalFileSize = totalFileSize;
            NewRevId = newRevId;
            DataInfo = dataInfo;
            Segment = segment;
            HashProvider = hashProvider;

            // UncompressedSize stays 0 when there is no data buffer; otherwise it is the byte
            // count read at construction.
            if (dataInfo != null && dataInfo.Data != null)
                UncompressedSize = dataInfo.Length;
        }

        internal long NewRevId;
        internal CM.Common.ObjectDataInfoWithSize DataInfo;
        internal ulong Segment;
        internal HashProvider HashProvider;
        internal long UncompressedSize;
        internal string Path;
        internal long TotalFileSize;
    }
}
