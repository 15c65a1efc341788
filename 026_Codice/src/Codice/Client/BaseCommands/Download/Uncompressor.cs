using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Uncompresses the data of a downloaded segment into the output buffer; data sent without
    /// compression is handed on as it came. The time spent goes to the given timer.
    /// </summary>
    internal static class Uncompressor
    {
        internal static byte[] Uncompress(
            EnumCompressionType compression,
            byte[] data,
            int dataSize,
            byte[] outputBuffer,
            StatTimer.KnownTimers uncompressTimer,
            out int uncompressedSize)
        {
            if (compression != EnumCompressionType.ZLib)
            {
                uncompressedSize = dataSize;
                return data;
            }

            int startTime = StatTimer.GetTime();

            uncompressedSize = Compression.Uncompress(compression, data, dataSize, outputBuffer);

            StatTimer.UpdateTimer(uncompressTimer, startTime);

            return outputBuffer;
        }
    }
}
