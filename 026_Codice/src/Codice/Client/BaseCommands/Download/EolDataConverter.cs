/*
 * Converts line endings of a file's data chunk by chunk while keeping a running hash and byte
 * count of the converted output. Convert is called once per chunk and Flush after the last chunk
 * to emit buffered bytes; only then do GetNewHash and GetNewSize cover the whole result.
 */
using System.IO;

using Codice.Client.Common;
using Codice.Client.BaseCommands.Download.AutoEol;

namespace Codice.Client.BaseCommands.Download
{
    public class EolDataConverter
    {
        public EolDataConverter(EolConversion eolConversion)
        {
            mEolConversion = eolConversion;
            mNewFileSize = 0;
            mHashProvider = new HashProvider();
        }

        public string GetNewHash()
        {
            return mHashProvider.GetCalculatedHashCode();
        }

        public long GetNewSize()
        {
            return mNewFileSize;
        }

        public void Convert(byte[] data, int dataLength, byte[] outputData, out int outputLength)
        {
            // The converter is picked from the first chunk only and reused for the rest of the
            // file.
            if (mConverter == null)
                mConverter = EolConverterBuilder.GetEolConverter(
                    data, dataLength, mEolConversion);

            // The stream wraps the caller's fixed array and cannot grow, so outputData must be big
            // enough for the converted chunk; its final position is the output length.
            using (MemoryStream writer = new MemoryStream(outputData))
            {
                mConverter.Convert(data, dataLength, writer);
                outputLength = (int)writer.Position;
            }

            mHashProvider.ComputeBytes(outputData, outputLength);

            mNewFileSize += outputLength;
        }

        internal void Flush(Stream writer)
        {
            if (mConverter == null)
                return;

            byte[] outputData;
            int outputLength;

            mConverter.Flush(writer, out outputData, out outputLength);

            if (outputLength == 0)
                return;

            mHashProvider.ComputeBytes(outputData, outputLength);

            mNewFileSize += outputLength;
        }

        EolConversion mEolConversion;
        IEolConverter mConverter;

        long mNewFileSize;
        HashProvider mHashProvider;
    }
}
