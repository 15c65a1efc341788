/*
 * Rewrites line endings in UTF-32 text of either byte order, four bytes per character. Up to three
 * bytes left over from one Convert call are kept in mOffset, and ProcessOffset joins them with the
 * start of the next buffer before the main loop runs. Buffers too small to complete a character
 * are only appended to those kept bytes. Flush writes any leftover bytes unchanged. CR, LF and CR
 * LF each become one copy of the target end-of-line, with the LF flag carried across calls.
 */
using System;
using System.IO;
using System.Text;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download.AutoEol
{
    internal class Utf32Converter : IEolConverter
    {
        public Utf32Converter(EolConversion conversion, bool bIsBigEndian)
        {
            mbIsBigEndian = bIsBigEndian;
            mNewEol = BuildEol(conversion, bIsBigEndian);
        }

        /// <summary>
        /// Trace with 2 bytes pending and 7 new bytes: 9 % 4 leaves 1, so the read end is 6.
        /// ProcessOffset joins the 2 kept bytes with data[0..1], the loop converts bytes 2-5, and
        /// byte 6 becomes the new single pending byte.
        /// </summary>
        public void Convert(byte[] data, int dataLength, System.IO.Stream writer)
        {
            // Fewer than four bytes in total, pending plus new, cannot make a character, so they
            // are only stored. Because that sum is at most 3, the 3-byte buffer suffices.
            if (!AreEnoughBytesToProcessAChar(dataLength))
            {
                AppendDataToOffset(data, dataLength);
                return;
            }

            int startIndex;
            ProcessOffset(data, dataLength, writer, out startIndex);

            int lengthToRead = GetLengthToRead(dataLength);

            for (int i = startIndex; i < lengthToRead; i += 4)
            {
                byte byteOrdIndex0 = data[i];
                byte byteOrdIndex1 = data[i + 1];
                byte byteOrdIndex2 = data[i + 2];
                byte byteOrdIndex3 = data[i + 3];

                ConvertChar(byteOrdIndex0, byteOrdIndex1, byteOrdIndex2, byteOrdIndex3, writer);
            }

            // New pending bytes are copied to the start of mOffset, which is free again because
            // ProcessOffset has already consumed its old contents.
            mOffesetLength = dataLength - lengthToRead;

            if (mOffesetLength == 0)
                return;

            Array.Copy(data, lengthToRead, mOffset, 0, mOffesetLength);
        }

        /// <summary>
        /// Returns the internal buffer itself, with the length telling how many of its bytes are
        /// valid. With a length of 0, nothing is written.
        /// </summary>
        public void Flush(System.IO.Stream writer, out byte[] flushedData, out int flushedDataLength)
        {
            flushedData = mOffset;
            flushedDataLength = mOffesetLength;

            if (mOffesetLength == 0)
                return;

            writer.Write(mOffset, 0, mOffesetLength);
        }

        bool AreEnoughBytesToProcessAChar(int dataLength)
        {
            return dataLength + mOffesetLength >= 4;
        }

        void AppendDataToOffset(byte[] data, int dataLength)
        {
            Array.Copy(data, 0, mOffset, mOffesetLength, dataLength);

            mOffesetLength += dataLength; /* never greater than four */
        }

        /// <summary>
        /// Completes the pending character with the first 4 minus mOffesetLength bytes of data. It
        /// reports through startIndex where whole characters begin in data. The caller has already
        /// checked that enough bytes exist.
        /// </summary>
        void ProcessOffset(byte[] data, int dataLength, System.IO.Stream writer, out int startIndex)
        {
            if (mOffesetLength == 0)
            {
                startIndex = 0;
                return;
            }

            switch (mOffesetLength)
            {
                case 3:
                    ConvertChar(mOffset[0], mOffset[1], mOffset[2], data[0], writer);
                    startIndex = 1;
                    return;
                case 2:
                    ConvertChar(mOffset[0], mOffset[1], data[0], data[1], writer);
                    startIndex = 2;
                    return;
                case 1:
                    ConvertChar(mOffset[0], data[0], data[1], data[2], writer);
                    startIndex = 3;
                    return;
            }

            startIndex = 0;
        }

        /// <summary>
        /// A character counts as a line break only when the byte chosen by byte order holds CR or
        /// LF and the other three bytes are zero. Any other character is copied in input order and
        /// cancels a pending LF swallow.
        /// </summary>
        void ConvertChar(byte byte0, byte byte1, byte byte2, byte byte3, System.IO.Stream writer)
        {
            byte bMostlySignificantByte = mbIsBigEndian ? byte3 : byte0;
            byte bLeastSignificantByte = mbIsBigEndian ? byte0 : byte3;

            switch (bMostlySignificantByte)
            {
                case (byte)'\r':
                    if (byte1 != 0 || byte2 != 0 || bLeastSignificantByte != 0)
                        break;

                    mbConsumeNextCharIfLineFeed = true;
                    writer.Write(mNewEol, 0, mNewEol.Length);
                    return;
                case (byte)'\n':
                    if (byte1 != 0 || byte2 != 0 || bLeastSignificantByte != 0)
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
            writer.WriteByte(byte2);
            writer.WriteByte(byte3);
        }

        /// <summary>
        /// Drops the trailing bytes that, counted together with the pending ones, do not fill a
        /// whole character.
        /// </summary>
        int GetLengthToRead(int dataLength)
        {
            int howMany = (dataLength + mOffesetLength) % 4;

            return dataLength - howMany;
        }

        static byte[] BuildEol(EolConversion conversion, bool bIsBigEndian)
        {
            switch (conversion)
            {
                case EolConversion.CR:

                    return !bIsBigEndian ?
                        new byte[]{ (byte)'\r', 0, 0, 0 } :
                        new byte[]{ 0, 0, 0, (byte)'\r' };

                case EolConversion.LF:

                    return !bIsBigEndian ?
                        new byte[]{ (byte)'\n', 0, 0, 0 } :
                        new byte[]{ 0, 0, 0, (byte)'\n' };

                case EolConversion.CRLF:

                    return !bIsBigEndian ?
                        new byte[]{ (byte)'\r', 0, 0, 0, (byte)'\n', 0, 0, 0 } :
                        new byte[]{ 0, 0, 0, (byte)'\r', 0, 0, 0, (byte)'\n' };

                // Auto encodes Environment.NewLine as UTF-32 in the text's byte order.
                case EolConversion.Auto:

                    return bIsBigEndian ?
                        new UTF32Encoding(true, false).GetBytes(System.Environment.NewLine) :
                        Encoding.UTF32.GetBytes(System.Environment.NewLine);

                default:
                    throw SingleByteEolConverter.BuildNotSupportedConversion(conversion);
            }
        }

        bool mbIsBigEndian;
        bool mbConsumeNextCharIfLineFeed = false;

        byte[] mNewEol;

        /// <summary>
        /// Holds at most three pending bytes, since four would already form a character.
        /// </summary>
        byte[] mOffset = new byte[3];
        int mOffesetLength = 0;
    }
}
