using System;
using System.IO;
using System.Text;

namespace Codice.Client.Common
{
    /// <summary>
    /// Tells the encoding of files and turns the encoding names of the configuration and the
    /// command line into encodings. A byte order mark decides when there is one.
    /// </summary>
    public static class EncodingManager
    {
        public static readonly Encoding UTF8WithoutBOM = new UTF8Encoding(false);

        public static Encoding DefaultEncoding
        {
            get { return Encoding.Default; }
        }

        /// <summary>
        /// Takes an EncodingType name ("utf8", "Utf16LittleEndian"...) or any name .NET knows
        /// ("utf-8", "iso-8859-1"...). Empty, "none" or an unknown name gives the default.
        /// </summary>
        public static Encoding GetEncodingFromType(string encodingName)
        {
            if (string.IsNullOrEmpty(encodingName))
                return DefaultEncoding;

            EncodingType type;
            if (Enum.TryParse(encodingName.Replace("-", string.Empty).Replace(" ", string.Empty),
                    true, out type))
                return GetEncodingFromType(type);

            try
            {
                return Encoding.GetEncoding(encodingName);
            }
            catch (ArgumentException)
            {
                return DefaultEncoding;
            }
        }

        static Encoding GetEncodingFromType(EncodingType type)
        {
            switch (type)
            {
                case EncodingType.Ansi:
                    return Encoding.Default;
                case EncodingType.Ascii:
                    return Encoding.ASCII;
                case EncodingType.Utf7:
                    return Encoding.UTF7;
                case EncodingType.Utf8:
                    return UTF8WithoutBOM;
                case EncodingType.Utf8WithBom:
                    return Encoding.UTF8;
                case EncodingType.Utf16LittleEndian:
                    return Encoding.Unicode;
                case EncodingType.Utf16BigEndian:
                    return Encoding.BigEndianUnicode;
                case EncodingType.Utf32LittleEndian:
                    return Encoding.UTF32;
                case EncodingType.Utf32BigEndian:
                    return new UTF32Encoding(true, true);
                default:
                    return DefaultEncoding;
            }
        }

        /// <summary>
        /// EncodingType.None when the data starts with no known byte order mark.
        /// </summary>
        public static EncodingType GetEncodingFromBOM(byte[] data, int dataLength)
        {
            if (HasPrefix(data, dataLength, 0xFF, 0xFE, 0x00, 0x00))
                return EncodingType.Utf32LittleEndian;
            if (HasPrefix(data, dataLength, 0x00, 0x00, 0xFE, 0xFF))
                return EncodingType.Utf32BigEndian;
            if (HasPrefix(data, dataLength, 0xEF, 0xBB, 0xBF))
                return EncodingType.Utf8WithBom;
            if (HasPrefix(data, dataLength, 0xFF, 0xFE))
                return EncodingType.Utf16LittleEndian;
            if (HasPrefix(data, dataLength, 0xFE, 0xFF))
                return EncodingType.Utf16BigEndian;

            return EncodingType.None;
        }

        /// <summary>
        /// The encoding of the file by its byte order mark; without one, the default.
        /// </summary>
        public static Encoding GetEncoding(string path)
        {
            return CalcFileEncoding(path, DefaultEncoding, false);
        }

        /// <summary>
        /// The encoding of the file by its byte order mark. Without one, UTF-8 when
        /// bDetectUtf8WithoutBom is set and the content is valid UTF-8 with non-ASCII text, else
        /// defaultEncoding (the default when null).
        /// </summary>
        public static Encoding CalcFileEncoding(
            string path, Encoding defaultEncoding, bool bDetectUtf8WithoutBom)
        {
            byte[] data = ReadStart(path);

            EncodingType bomType = GetEncodingFromBOM(data, data.Length);
            if (bomType != EncodingType.None)
                return GetEncodingFromType(bomType);

            if (bDetectUtf8WithoutBom && IsUtf8WithNonAsciiText(data))
                return UTF8WithoutBOM;

            return defaultEncoding ?? DefaultEncoding;
        }

        static byte[] ReadStart(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] buffer = new byte[(int)Math.Min(stream.Length, DETECTION_BYTES)];
                int read = 0;
                while (read < buffer.Length)
                {
                    int count = stream.Read(buffer, read, buffer.Length - read);
                    if (count == 0)
                        break;
                    read += count;
                }
                return buffer;
            }
        }

        static bool IsUtf8WithNonAsciiText(byte[] data)
        {
            bool bHasNonAscii = false;
            int i = 0;

            while (i < data.Length)
            {
                byte b = data[i];
                int followers = b < 0x80 ? 0 : (b & 0xE0) == 0xC0 ? 1 : (b & 0xF0) == 0xE0 ? 2 :
                    (b & 0xF8) == 0xF0 ? 3 : -1;

                if (followers < 0)
                    return false;

                if (followers > 0)
                    bHasNonAscii = true;

                // A sequence cut by the end of the read block still counts as valid.
                for (int j = 1; j <= followers && i + j < data.Length; j++)
                {
                    if ((data[i + j] & 0xC0) != 0x80)
                        return false;
                }

                i += followers + 1;
            }

            return bHasNonAscii;
        }

        static bool HasPrefix(byte[] data, int dataLength, params byte[] prefix)
        {
            if (data == null || dataLength < prefix.Length)
                return false;

            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                    return false;
            }

            return true;
        }

        const int DETECTION_BYTES = 64 * 1024;
    }
}
