/*
 * Rewrites line endings in single-byte text passed in as a series of buffers. Each CR, LF or CR LF
 * pair becomes one copy of the target end-of-line bytes, and every other byte is copied unchanged.
 * The pending-LF flag lives on the instance, so a CR LF pair split across two Convert calls still
 * yields one line ending.
 */
using System;
using System.IO;
using System.Text;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download.AutoEol
{
    internal class SingleByteEolConverter : IEolConverter
    {
        internal SingleByteEolConverter(EolConversion conversion)
        {
            mNewEol = BuildEol(conversion);
        }

        /// <summary>
        /// Example with LF as the target: bytes a CR LF b become a LF b, while CR CR becomes two
        /// LFs.
        /// </summary>
        public void Convert(byte[] data, int dataLength, Stream writer)
        {
            for (int i = 0; i < dataLength; i++)
            {
                byte currentByte = data[i];

                switch (currentByte)
                {
                    case CARRIAGE_RETURN:
                        mbConsumeNextCharIfLineFeed = true;
                        writer.Write(mNewEol, 0, mNewEol.Length);
                        break;
                    case LINE_FEED:
                        if (mbConsumeNextCharIfLineFeed)
                        {
                            mbConsumeNextCharIfLineFeed = false;
                            break;
                        }

                        writer.Write(mNewEol, 0, mNewEol.Length);
                        break;
                    default:
                        mbConsumeNextCharIfLineFeed = false;
                        writer.WriteByte(data[i]);
                        break;
                }
            }
        }

        /// <summary>
        /// Nothing is held back between calls, so there is never data to flush.
        /// </summary>
        public void Flush(Stream writer, out byte[] flushedData, out int flushedDataLength)
        {
            flushedData = null;
            flushedDataLength = 0;
        }

        internal static Exception BuildNotSupportedConversion(EolConversion conversion)
        {
            return new Exception(string.Format("Not supported eol conversion {0}", conversion));
        }

        byte[] BuildEol(EolConversion conversion)
        {
            switch (conversion)
            {
                case EolConversion.CR:
                    return new byte[]{ CARRIAGE_RETURN };
                case EolConversion.LF:
                    return new byte[]{ LINE_FEED };
                case EolConversion.CRLF:
                    return new byte[]{ CARRIAGE_RETURN, LINE_FEED };
                // Auto uses the platform newline from Environment.NewLine, encoded as UTF-8 bytes.
                case EolConversion.Auto:
                    return Encoding.UTF8.GetBytes(System.Environment.NewLine);
                default:
                    throw BuildNotSupportedConversion(conversion);
            }
        }

        internal const byte CARRIAGE_RETURN = 13;
        internal const byte LINE_FEED = 10;

        /// <summary>
        /// Set after a CR so that an immediately following LF is swallowed. Any other byte clears
        /// it.
        /// </summary>
        bool mbConsumeNextCharIfLineFeed = false;
        byte[] mNewEol;
    }
}
