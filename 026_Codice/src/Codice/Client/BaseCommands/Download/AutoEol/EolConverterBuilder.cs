/*
 * Picks an end-of-line converter for a byte buffer. A byte order mark decides first. Without one,
 * the leading bytes are sampled and zero bytes are counted by offset modulo 4 to guess UTF-16 or
 * UTF-32 and the byte order, with the single-byte converter as the fallback.
 * GetConverterFromZerosDistribution settles clear patterns and returns null for mixed ones. Mixed
 * patterns then go to the looser scoring in GetBestEolConverterCanditateFromZerosDistribution.
 */
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download.AutoEol
{
    internal class EolConverterBuilder
    {
        /// <summary>
        /// Upper bound on how many leading bytes are sampled for zero counts.
        /// </summary>
        private const int MAX_LENGTH_TO_CHECK = 1000;

        internal static IEolConverter GetEolConverter(byte[] data, int dataLength, EolConversion conversion)
        {
            IEolConverter converter;

            if (TryGetConverterFromBom(data, dataLength, conversion, out converter))
                return converter;

            return GetConverterFromContent(data, dataLength, conversion);
        }

        /// <summary>
        /// Returns false only when no BOM is found. Any BOM encoding other than the four
        /// UTF-16/UTF-32 variants gets the single-byte converter.
        /// </summary>
        private static bool TryGetConverterFromBom(
            byte[] data, int dataLength, EolConversion eolConversion, out IEolConverter converter)
        {
            EncodingType encoding = EncodingManager.GetEncodingFromBOM(data, dataLength);

            if (encoding == EncodingType.None)
            {
                converter = null;
                return false;
            }

            switch (encoding)
            {
                case EncodingType.Utf16BigEndian:
                    converter = new Utf16Converter(eolConversion, true);
                    return true;
                case EncodingType.Utf16LittleEndian:
                    converter = new Utf16Converter(eolConversion, false);
                    return true;
                case EncodingType.Utf32BigEndian:
                    converter = new Utf32Converter(eolConversion, true);
                    return true;
                case EncodingType.Utf32LittleEndian:
                    converter = new Utf32Converter(eolConversion, false);
                    return true;
            }

            converter = new SingleByteEolConverter(eolConversion);
            return true;
        }

        private static IEolConverter GetConverterFromContent(byte[] data, int dataLength, EolConversion eolConversion)
        {
            int[] zeros = GetZerosDistribution(data, dataLength);

            IEolConverter converter = GetConverterFromZerosDistribution(zeros, eolConversion);

            if (converter != null)
                return converter;

            return GetBestEolConverterCanditateFromZerosDistribution(zeros, eolConversion);
        }

        /// <summary>
        /// Counts zero bytes into four slots by index modulo 4. It scans the first 1000 bytes, or
        /// all but the last byte when the buffer holds 1000 or fewer. An empty buffer gives a
        /// length of -1, so every count stays 0.
        /// </summary>
        private static int[] GetZerosDistribution(byte[] data, int dataLength)
        {
            int[] retVal;
            int[] zeros = new int[4];
            retVal = zeros;

            int length = MAX_LENGTH_TO_CHECK < dataLength ? MAX_LENGTH_TO_CHECK : dataLength - 1;

            for (int i = 0; i < length; i++)
            {
                if (data[i] != 0)
                    continue;

                retVal[i % 4]++;
            }

            return retVal;
        }

        /// <summary>
        /// Settles unambiguous patterns. In long UTF-16LE text of ASCII characters, zeros sit at
        /// odd offsets, so slots 1 and 3 fill while 0 and 2 stay empty, and the slot-3 branch picks
        /// little-endian UTF-16. No zeros at all gives the single-byte converter. A pattern that
        /// fits no branch returns null.
        /// </summary>
        private static IEolConverter GetConverterFromZerosDistribution(int[] zerosDistribution, EolConversion eolConversion)
        {
            if (zerosDistribution[0] > 0)
            {
                if (zerosDistribution[1] == 0 &&
                    zerosDistribution[3] == 0)
                    return new Utf16Converter(eolConversion, true); //bigEndian

                if (zerosDistribution[3] == 0)
                    return new Utf32Converter(eolConversion, true); //big endian

                return null;
            }

            if (zerosDistribution[3] > 0)
            {
                if (zerosDistribution[0] == 0 &&
                    zerosDistribution[2] == 0)
                    return new Utf16Converter(eolConversion, false); //littleEndian

                if (zerosDistribution[0] == 0)
                    return new Utf32Converter(eolConversion, false);

                return null;
            }

            if (zerosDistribution[1] > 0)
            {
                if (zerosDistribution[0] == 0 &&
                    zerosDistribution[2] == 0)
                    return new Utf16Converter(eolConversion, false); //littleEndian

                return null;
            }

            if (zerosDistribution[2] > 0)
            {
                if (zerosDistribution[1] == 0 &&
                    zerosDistribution[3] == 0)
                    return new Utf16Converter(eolConversion, true); //bigEndian

                return null;
            }

            return new SingleByteEolConverter(eolConversion);
        }

        /// <summary>
        /// Scores mixed patterns. Equal counts, or a largest count more than four times the
        /// smallest, mean no clear alignment and give single byte: for {1,2,3,5}, 1*4 &lt; 5.
        /// Otherwise the emptiest and fullest slots pick the byte order. For {10,12,11,30}, slot 0
        /// is the minimum and slot 3 the maximum, and 12*2 is not below 11, so little-endian UTF-16
        /// wins.
        /// </summary>
        private static IEolConverter GetBestEolConverterCanditateFromZerosDistribution(
            int[] zeros, EolConversion eolConversion)
        {
            if (zeros[0] == zeros[1] && zeros[1] == zeros[2] && zeros[2] == zeros[3])
                return new SingleByteEolConverter(eolConversion);

            int min = System.Math.Min(zeros[0], System.Math.Min(zeros[1],
                System.Math.Min(zeros[2], zeros[3])));

            int max = System.Math.Max(zeros[0], System.Math.Max(zeros[1],
                System.Math.Max(zeros[2], zeros[3])));

            if (min * 4 < max)
                return new SingleByteEolConverter(eolConversion);

            if (zeros[0] == min && zeros[3] == max)
            {
                // A slot-2 count above twice slot 1 suggests zeros fill three of every four
                // positions, as in UTF-32.
                if ((zeros[1]*2) < zeros[2])
                    return new Utf32Converter(eolConversion, false);

                return new Utf16Converter(eolConversion, false); //littleendian
            }

            if (zeros[3] == min && zeros[0] == max)
            {
                if ((zeros[2]*2) < zeros[1])
                    return new Utf32Converter(eolConversion, true); //big endian

                return new Utf16Converter(eolConversion, true); //big endian
            }

            // Neither extreme pair matched, so the position of the minimum alone decides the byte
            // order.
            if (zeros[0] == min || zeros[2] == min)
                return new Utf16Converter(eolConversion, false); //littleendian

            return new Utf16Converter(eolConversion, true); //bigendian
        }
    }
}
