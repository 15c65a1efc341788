using System.IO;

namespace Codice.Utils
{
    /// <summary>
    /// Classifies a stream as binary or text from its first bytes.
    /// </summary>
    public static class BinaryStreamDetector
    {
        /// <summary>
        /// readBuffer must hold at least INITIAL_READ_SIZE bytes, since the first read asks for
        /// that many. The stream is consumed by this call.
        /// </summary>
        public static bool IsBinary(Stream stream, byte[] readBuffer)
        {
            try
            {
                int bytesRead = stream.Read(readBuffer, 0, BinaryStreamDetector.INITIAL_READ_SIZE);
                // The BOM check must come before the zero-byte scan, because UTF-16 and UTF-32
                // text normally contains zero bytes and would otherwise count as binary.
                if (IsUnicode(readBuffer, bytesRead))
                    return false;

                // With no BOM, any zero byte among the bytes read means binary.
                if (HasZeroByte(readBuffer, bytesRead))
                    return true;

                // Initial read was enough capacity to see if it's Unicode and
                // no zero bytes were found, and not a binary file
                if (bytesRead < BinaryStreamDetector.INITIAL_READ_SIZE)
                    return false;

                // Read remaining file
                bytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
                // This read refills the buffer from offset 0 with the next block of up to
                // readBuffer.Length bytes, and only that block is scanned.
                return HasZeroByte(readBuffer, bytesRead);
            }
            catch
            {
                // In case of exceptions, treat as binary
                return true;
            }
        }

        /// <summary>
        /// Scans only the first length bytes. Bytes left from an earlier read are ignored.
        /// </summary>
        static bool HasZeroByte(byte[] buffer, int length)
        {
            for (int i = 0; i < length; i++)
            {
                // Binary file contains value 0(zero)
                if (buffer[i] == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each check compares as many leading bytes as its mark has, so the length guards keep
        /// short reads from matching stale buffer contents. Any match returns true, so the order of
        /// checks does not change the result.
        /// </summary>
        static bool IsUnicode(byte[] unicodeBOM, int length)
        {
            // Check UNICODE, based on http://en.wikipedia.org/wiki/Byte_order_mark#Representations_of_byte_order_marks_by_encoding
            // EF BB BF UTF-8 
            // FF FE UTF-16, little endian 
            // FE FF UTF-16, big endian 
            // FF FE 00 00 UTF-32, little endian 
            // 00 00 FE FF UTF-32, big-endian
            // 2B 2F 76 (38 | 39 | 2B | 2F) UTF-7 
            // F7 64 4C UTF-1 
            // DD 73 66 73 UTF-EBCDIC 
            // 0E FE FF SCSU 
            // FB EE 28 BOCU-1

            if (length >= 4)
            {
                if (IsUTF32BigEndian(unicodeBOM)) return true;
                if (IsUTF32LittleEndian(unicodeBOM)) return true;
                if (IsUTFEBCDIC(unicodeBOM)) return true;
            }

            if (length >= 2)
            {
                if (IsUTF16BigEndian(unicodeBOM)) return true;
                if (IsUTF16LittleEndian(unicodeBOM)) return true;
            }

            if (length >= 3)
            {
                if (IsUTF8(unicodeBOM)) return true;
                // Only the three fixed bytes are compared. The fourth UTF-7 byte is not checked.
                if (IsUTF7(unicodeBOM)) return true;
                if (IsUTF1(unicodeBOM)) return true;
                if (IsBOCU1(unicodeBOM)) return true;
                if (IsSCSU(unicodeBOM)) return true;
            }

            return false;
        }

        // EF BB BF UTF-8 
        static bool IsUTF8(byte[] unicodeBOM)
        {
            byte[] UTF8Bom = new byte[3] { 0xEF, 0xBB, 0xBF };
            return ByteArrayCompare(unicodeBOM, UTF8Bom);
        }

        // FE FF UTF-16, big endian 
        static bool IsUTF16BigEndian(byte[] unicodeBOM)
        {
            byte[] UTF16BigEndianBom = new byte[2] { 0xFE, 0xFF };
            return ByteArrayCompare(unicodeBOM, UTF16BigEndianBom);
        }

        // FF FE UTF-16, little endian 
        static bool IsUTF16LittleEndian(byte[] unicodeBOM)
        {
            byte[] UTF16LittleEndianBom = new byte[2] { 0xFF, 0xFE };
            return ByteArrayCompare(unicodeBOM, UTF16LittleEndianBom);
        }

        // 00 00 FE FF UTF-32, big-endian
        static bool IsUTF32BigEndian(byte[] unicodeBOM)
        {
            byte[] UTF32BigEndianBom = new byte[4] { 0x00, 0x00, 0xFE, 0xFF };
            return ByteArrayCompare(unicodeBOM, UTF32BigEndianBom);
        }

        // FF FE 00 00 UTF-32, little endian 
        static bool IsUTF32LittleEndian(byte[] unicodeBOM)
        {
            byte[] UTF32LittleEndianBom = new byte[4] { 0xFF, 0xFE, 0x00, 0x00 };
            return ByteArrayCompare(unicodeBOM, UTF32LittleEndianBom);
        }

        // 2B 2F 76 (38 | 39 | 2B | 2F) UTF-7 
        static bool IsUTF7(byte[] unicodeBOM)
        {
            byte[] UTF7Bom = new byte[3] { 0x2B, 0x2F, 0x76 };
            return ByteArrayCompare(unicodeBOM, UTF7Bom);
        }

        // F7 64 4C UTF-1
        static bool IsUTF1(byte[] unicodeBOM)
        {
            byte[] UTF1Bom = new byte[3] { 0xF7, 0x64, 0x4C };
            return ByteArrayCompare(unicodeBOM, UTF1Bom);
        }

        // DD 73 66 73 UTF-EBCDIC 
        static bool IsUTFEBCDIC(byte[] unicodeBOM)
        {
            byte[] UTF1Bom = new byte[4] { 0xDD, 0x73, 0x66, 0x73 };
            return ByteArrayCompare(unicodeBOM, UTF1Bom);
        }

        // 0E FE FF SCSU
        static bool IsSCSU(byte[] unicodeBOM)
        {
            byte[] UTF1Bom = new byte[3] { 0x0E, 0xFE, 0xFF };
            return ByteArrayCompare(unicodeBOM, UTF1Bom);
        }

        // FB EE 28 BOCU-1
        static bool IsBOCU1(byte[] unicodeBOM)
        {
            byte[] UTF1Bom = new byte[3] { 0xFB, 0xEE, 0x28 };
            return ByteArrayCompare(unicodeBOM, UTF1Bom);
        }

        /// <summary>
        /// Prefix match: compares only a2.Length bytes of a1, so a1 must be at least that long.
        /// </summary>
        static bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            for (int i = 0; i < a2.Length; i++)
                if (a1[i] != a2[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Size of the first probe: 100 bytes.
        /// </summary>
        private const int INITIAL_READ_SIZE = 100;
    }
}
