/*
 * Declares a line-ending converter: Convert writes data into a stream; Flush returns bytes and a
 * length.
 */
using System.IO;

namespace Codice.Client.BaseCommands.Download.AutoEol
{
    public interface IEolConverter
    {
        void Convert(byte[] data, int dataLength, Stream writer);
        void Flush(Stream writer, out byte[] flushedData, out int flushedDataLength);
    }
}
