/*
 * Converts between bytes and megabytes using binary units of 1024 × 1024 bytes, and formats a
 * numeric byte string as a two-decimal megabytes-per-second label.
 */
using System;
using System.Globalization;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class IOStatsUtils
    {
        public static long ConvertToBytes(long sizeInMBytes)
        {
            return sizeInMBytes * BYTES_IN_KB * BYTES_IN_KB;
        }

        public static long ConvertToMegaBytes(long sizeInBytes)
        {
            // Integer division truncates, so 1572864 bytes (1.5 MB) returns 1.
            return sizeInBytes / BYTES_IN_KB / BYTES_IN_KB;
        }

        public static string ConvertToMBytesHumanReadable(string valueInBytes)
        {
            decimal value = new decimal(-1);
            if (!decimal.TryParse(valueInBytes, out value))
                return string.Empty;

            // For example "3145728" becomes 3 and is formatted as "3.00 MB/sec."; text that does
            // not parse, or a negative result, gives an empty string.
            value = value / new Decimal(BYTES_IN_KB) / new Decimal(BYTES_IN_KB);
            if (value < new Decimal(0))
                return string.Empty;

            return string.Format(MB_PER_SEC_HUMAN_READABLE,
                value.ToString("N", CultureInfo.InvariantCulture));
        }

        const long BYTES_IN_KB = 1024;
        const string MB_PER_SEC_HUMAN_READABLE = "{0} MB/sec.";
    }
}
