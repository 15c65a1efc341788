/*
 * Formats byte counts for display in powers of 1024. GetSuitableUnit divides the magnitude until
 * it drops below 1024 or reaches terabytes. ConvertToSize divides the count by 1024 raised to the
 * unit's ordinal. The string methods format that value and append the unit name.
 */
using System;

namespace Codice.Client.Common
{
    /// <summary>
    /// Writes byte counts in the largest unit under which they are still at least one
    /// ("1.50 MB"); bytes are written without decimals.
    /// </summary>
    public static class SizeConverter
    {
        /// <summary>
        /// Each value's ordinal is the power of 1024 that ConvertToSize divides by, so the order
        /// must not change.
        /// </summary>
        public enum EnumUnitSize
        {
            sizeBytes,
            sizeKBytes,
            sizeMBytes,
            sizeGBytes,
            sizeTBytes
        }

        public static string ConvertToSizeString(long size)
        {
            EnumUnitSize unit = GetSuitableUnit(size);
            return ConvertToSizeString_NoUnit(size, unit) + " " + GetUnitString(unit);
        }

        public static string ConvertToSizeString_NoUnit(long size, EnumUnitSize unit)
        {
            // For example, 1572864 bytes in MB is 1572864 / 1024^2 = 1.5, written "1.50" with the
            // current culture's decimal separator, while 900 bytes stays "900".
            return ConvertToSizeString_NoUnit(
                size, unit, unit == EnumUnitSize.sizeBytes ? "{0}" : "{0:#0.00}");
        }

        public static string ConvertToSizeString_NoUnit(long size, EnumUnitSize unit, string format)
        {
            return string.Format(format, ConvertToSize(size, unit));
        }

        public static float ConvertToSize(long size, EnumUnitSize unit)
        {
            return (float)(size / Math.Pow(UNIT_FACTOR, (int)unit));
        }

        public static EnumUnitSize GetSuitableUnit(long size)
        {
            EnumUnitSize unit = EnumUnitSize.sizeBytes;
            // Taking Math.Abs of the double avoids the overflow of Math.Abs(long.MinValue), and a
            // negative size gets the unit of its magnitude.
            double value = Math.Abs((double)size);

            // The loop stops at TB, so 5 * 1024^5 bytes comes out as 5120.00 TB.
            while (value >= UNIT_FACTOR && unit < EnumUnitSize.sizeTBytes)
            {
                value /= UNIT_FACTOR;
                unit++;
            }

            return unit;
        }

        public static string GetUnitString(EnumUnitSize unit)
        {
            switch (unit)
            {
                case EnumUnitSize.sizeKBytes:
                    return "KB";
                case EnumUnitSize.sizeMBytes:
                    return "MB";
                case EnumUnitSize.sizeGBytes:
                    return "GB";
                case EnumUnitSize.sizeTBytes:
                    return "TB";
                default:
                    return "bytes";
            }
        }

        const double UNIT_FACTOR = 1024;
    }
}
