/*
 * Converts between SID strings such as S-1-5-32-544 and their binary layout. That layout is a
 * revision byte, a sub-authority count byte, a 6-byte big-endian identifier authority, then one
 * 4-byte little-endian value per sub-authority. NetWorkAPI uses ConvertToStringSid when the Win32
 * conversion throws.
 */
using System;
using System.Text;
using System.Globalization;

using System.Collections.Generic;

using Codice.Utils;
using Codice.CM.Common;

namespace Codice.CM.SEIDInfo
{
    public class SidConverter
    {
        /// <summary>
        /// Converts a raw array of bytes to its string sid representation.
        /// </summary>
        /// <param name="rawBytes"></param>
        /// <returns></returns>
        public static string ConvertToStringSid(byte[] rawBytes)
        {
            // Any failure, including reading past the end of a short array, is rethrown as a
            // CmException with code CANT_CONVERT_SID.
            try
            {
                int version = rawBytes[0];
                if (version != 1)
                    throw new ArgumentException("Invalid SID version");

                int subAuthorityCount = rawBytes[1];
                // Fifteen is the largest sub-authority count accepted.
                if (subAuthorityCount > 15)
                    throw new ArgumentException("Invalid SID");

                StringBuilder sidBuilder = new StringBuilder();
                sidBuilder.Append("S-1");
                sidBuilder.Append("-");

                // Bytes 2 to 7 are read most-significant first; for bytes 00 00 00 00 00 05 the
                // authority is 5.
                UInt64 IdentifierAuthority = (Convert.ToUInt64(rawBytes[2]) << 40) |
                    (Convert.ToUInt64(rawBytes[3]) << 32) |
                    (Convert.ToUInt64(rawBytes[4]) << 24) |
                    (Convert.ToUInt64(rawBytes[5]) << 16) |
                    (Convert.ToUInt64(rawBytes[6]) << 8) |
                    (rawBytes[7]);
                sidBuilder.Append(IdentifierAuthority);
                for (int index = 0; index < subAuthorityCount; index++)
                {
                    int position = 8 + (index * 4);
                    // BitConverter reads four bytes at 8 + 4*index; for example 20 02 00 00 gives
                    // 544, so the bytes 01 02 00…05 20 00 00 00 20 02 00 00 produce S-1-5-32-544.
                    UInt32 subAuthority = BitConverter.ToUInt32(rawBytes, position);
                    sidBuilder.Append("-");
                    sidBuilder.Append(subAuthority);
                }
                return sidBuilder.ToString();
            }
            catch (Exception e)
            {
                throw new CmException("CANT_CONVERT_SID", e.Message);
            }
        }

        /// <summary>
        /// Converts a string sid to its sbyte array representation.
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public static sbyte[] ConvertToSbyteSid(string sid)
        {
            // 48 bit Identifier authority is converted to big endian.
            // All other sub authorities are converted to 32-bit little endian.
            // Examples:
            // S-1-5-32-544
            // S-1-5-21-973103498-2584959096-242236213-1008
            try
            {
                // Null, empty or dash-less input returns null instead of throwing.
                if (sid == null || sid == string.Empty)
                    return null;

                if (sid.IndexOf("-") < 0)
                    return null;

                string[] sa = sid.Split("-".ToCharArray());

                // The first three parts are "S", the revision and the authority, so S-1-5-32-544
                // splits into 5 parts and has 2 sub-authorities, giving 8 + 2*4 = 16 bytes.
                int subAuthorityCount = sa.Length - 3;

                List<byte> buff = new List<byte>();

                // revision
                buff.Add(byte.Parse(sa[1]));

                // sub authority count
                buff.Add(byte.Parse(subAuthorityCount.ToString()));

                // 48-bit Identifier Authority
                buff.AddRange(ConvertTo48bitBigEndian(sa[2]));

                // sub authorities
                for (int i = 3; i < sa.Length; i++)
                {
                    buff.AddRange(ConvertTo32bitLittleEndian(sa[i]));
                }
                return ConvertToSbyte(buff);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("INVALID_SID_FORMAT: '{0}' for sid '{1}'", e.Message, sid));
            }
        }

        /// <summary>
        /// Bytes above 127 become negative values in the signed result, for example 0xFF becomes
        /// -1.
        /// </summary>
        private static sbyte[] ConvertToSbyte(List<byte> list)
        {
            sbyte[] v = new sbyte[list.Count];
            for (int i = 0; i < list.Count; i++)
                v[i] = (sbyte) list[i];

            return v;
        }

        // converts into a 6 element byte array, in big endian
        private static byte[] ConvertTo48bitBigEndian(string s)
        {
            byte[] r = new byte[6];

            string hex = string.Empty;
            // For a value containing 0x, the text after the first two characters is used as hex
            // digits as is; it must provide 12 digits, since six pairs are read.
            if (s.IndexOf("0x") >= 0)
            {
                hex = s.Substring(2, s.Length - 2);
            }
            else
            {
                UInt64 n = UInt64.Parse(s);
                // Decimal input is padded to 12 hex digits: 5 becomes 000000000005, giving bytes
                // 00 00 00 00 00 05.
                hex = String.Format("{0:X12}", n);
            }

            for (int i = 0; i < r.Length; i++)
            {
                r[i] = byte.Parse(hex.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return r;
        }

        // converts into a 4 element byte array, in little endian
        private static byte[] ConvertTo32bitLittleEndian(string s)
        {
            // 544 formats as 00000220, which gives bytes 00 00 02 20; after reversing these become
            // 20 02 00 00.
            UInt32 n = UInt32.Parse(s);
            string hex = String.Format("{0:X8}", n);
            byte[] r = new byte[4];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = byte.Parse(hex.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
            }
            r = Reverse(r);
            return r;
        }

        /// <summary>
        /// Returns a new reversed array and leaves the input untouched.
        /// </summary>
        private static byte[] Reverse(byte[] other)
        {
            byte[] b = new byte[other.Length];

            for (int i = 0; i < b.Length; i++)
            {
                b[i] = other[b.Length - i - 1];
            }
            return b;
        }
    }
}
