/*
 * Rewrites line endings in UTF-16 text of either byte order, working two bytes at a time. When a
 * buffer leaves an odd byte over, that byte is kept in mOffset and paired with the first byte of
 * the next Convert call. Flush then writes out any byte still kept. Line endings follow the
 * single-byte rules: CR, LF and CR LF each become one copy of the target end-of-line.
 */
using System;
using System.IO;
using System.Text;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download.AutoEol
{
    internal class Utf16Converter : IEolConverter
    {
        public Utf16Converter(EolConversion conversion, bool bIsBigEndian)
        {
            mbIsBigEndian = bIsBigEndian;
            mNewEol = BuildEol(conversion, bIsBigEndian);
        }

        /// <summary>
        /// Expects a non-empty buffer whenever a byte is pending, since data[0] is read to complete
        /// it.
        /// </summary>
        public void Convert(byte[] data, int dataLength, Stream writer)
        {
            int startIndex = 0;

            if (mbHasOffset)
            {
                ConvertChar(mOffset, data[0], writer);

                startIndex++;
            }

            // Trace with no pending byte and 5 bytes: pairs 0-1 and 2-3 are converted and byte 4
            // is kept. On the next call with 5 bytes, the kept byte pairs with data[0], then pairs
            // 1-2 and 3-4 finish exactly, which clears the pending flag.
            int lengthToRead = GetLengthToRead(dataLength);

            for (int i = startIndex; i < lengthToRead; i += 2)
                ConvertChar(data[i], data[i + 1], writer);

            if (lengthToRead == dataLength)
            {
                mbHasOffset = false;
                return;
            }

            mOffset = data[dataLength - 1];
            mbHasOffset = true;
        }

        /// <summary>
        /// Writes the leftover odd byte to the stream as is and also returns it to the caller.
        /// </summary>
        public void Flush(System.IO.Stream writer, out byte[] flushedData, out int flushedDataLength)
        {
            if (!mbHasOffset)
            {
                flushedData = null;
                flushedDataLength = 0;
                return;
            }

            flushedData = new byte[]{mOffset};
            flushedDataLength = 1;
            writer.WriteByte(mOffset);
        }

        /// <summary>
        /// A code unit counts as a line break only when the byte chosen for the character holds CR
        /// or LF and the other byte is zero. Anything else has both bytes copied in input order and
        /// cancels a pending LF swallow.
        /// </summary>
        void ConvertChar(byte byte0, byte byte1, System.IO.Stream writer)
        {
            byte bMostlySignificantByte = mbIsBigEndian ? byte1 : byte0;
            byte bLeastSignificantByte = mbIsBigEndian ? byte0 : byte1;

            switch (bMostlySignificantByte)
            {
                case (byte)'\r':
                    if (bLeastSignificantByte != 0)
                        break;

                    mbConsumeNextCharIfLineFeed = true;
                    writer.Write(mNewEol, 0, mNewEol.Length);
                    return;
                case (byte)'\n':
                    if (bLeastSignificantByte != 0)
                        break;

                    if (mbConsumeNextCharIfLineFeed)
                    {
                        mbConsumeNextCharIfLineFeed = false;
                        return;
                    }

                    writer.Write(mNewEol, 0, mNewEol.Length);
                    return;
            }

            mbConsumeNextCharIfLineFeed = false;
            writer.WriteByte(byte0);
            writer.WriteByte(byte1);
        }

        /// <summary>
        /// Returns the end index of whole pairs once a pending byte has used up data[0]. An even
        /// length with a pending byte, or an odd length without one, leaves the last byte over.
        /// </summary>
        int GetLengthToRead(int dataLength)
        {
            if (dataLength % 2 == 0)
                return mbHasOffset ? dataLength - 1 : dataLength;

            return mbHasOffset ? dataLength : dataLength - 1;
        }

        static byte[] BuildEol(EolConversion conversion, bool bIsBigEndian)
        {
            switch (conversion)
            {
                case EolConversion.CR:

                    return !bIsBigEndian ?
                        new byte[]{ (byte)'\r', 0 } :
                        new byte[]{ 0, (byte)'\r' };

                case EolConversion.LF:

                    return !bIsBigEndian ?
                        new byte[]{ (byte)'\n', 0 } :
                        new byte[]{ 0, (byte)'\n' };

                case EolConversion.CRLF:

                    return !bIsBigEndian ?
                        new byte[]{ (byte)'\r', 0, (byte)'\n', 0 } :
                        new byte[]{ 0, (byte)'\r', 0, (byte)'\n' };

                // Auto encodes Environment.NewLine in the same byte order as the text.
                case EolConversion.Auto:

                    return bIsBigEndian ?
                        Encoding.BigEndianUnicode.GetBytes(System.Environment.NewLine) :
                        Encoding.Unicode.GetBytes(System.Environment.NewLine);

                default:
                    throw SingleByteEolConverter.BuildNotSupportedConversion(conversion);
            }
        }

        bool mbIsBigEndian;
        bool mbHasOffset = false;
        bool mbConsumeNextCharIfLineFeed = false;

        byte[] mNewEol;
        byte mOffset;
    }
}
