/*
 * Formats a transferred size and a total size in one shared unit, which SizeConverter picks from
 * the total. The transferred value is padded to the width of the total's number, so it stays in a
 * fixed column as it changes.
 */
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class GetFormattedSizes
    {
        public static void ForTransfer(
            long transferSize,
            long totalSize,
            out string formattedUpdatedSizeString,
            out string formattedTotalSizeString)
        {
            SizeConverter.EnumUnitSize suitableUnit = SizeConverter.GetSuitableUnit(totalSize);

            // Byte counts print as plain values, and every larger unit gets two decimals.
            string formatString = suitableUnit == SizeConverter.EnumUnitSize.sizeBytes ? "" : ":#0.00";

            float lfSize = SizeConverter.ConvertToSize(transferSize, suitableUnit);
            float lfTotalSize = SizeConverter.ConvertToSize(totalSize, suitableUnit);

            string str = "{0" + formatString + "}";
            formattedTotalSizeString = string.Format(str, lfTotalSize);
            int formattedTotalSizeStringSize = formattedTotalSizeString.Length;

            // For example, a total shown as 12.50 gives width 5 and the format "{0,5:#0.00}", so
            // 3.2 prints as " 3.20". The width is measured before the unit suffix is added, and
            // only the total gets that suffix.
            string strDown = "{0," + formattedTotalSizeStringSize + formatString + "}";
            formattedUpdatedSizeString = string.Format(strDown, lfSize);

            formattedTotalSizeString += " " + SizeConverter.GetUnitString(suitableUnit);
        }
    }
}
