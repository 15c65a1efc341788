using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    /// <summary>
    /// Helpers that build the line mappings. A real entry holds a 1-based line number and 0 marks a
    /// virtual placeholder line.
    /// </summary>
    public class MappingUtils
    {
        //
        // Method for sending lines to mapping
        //

        /// <summary>
        /// Finds the nearest line to the passed idx in the mapping
        /// going backwards until a non virtual line is found.
        /// If no line can be found, 0 is returned.
        /// </summary>
        /// <returns>The real mapping line number.</returns>
        /// <param name="mapping">Line number mapping.</param>
        /// <param name="virtualLineIndex">Virtual line number.</param>
        public static int FindNearestLine(List<int> mapping, int virtualLineIndex)
        {
            // Assumes virtualLineIndex is within the mapping. Virtual entries are skipped by
            // requiring a value above VIRTUAL_LINE.
            for (int idx = virtualLineIndex; idx >= 0; --idx)
            {
                if (mapping[idx] > VirtualLinesMapping.VIRTUAL_LINE)
                    return mapping[idx];
            }

            return 0;
        }

        /// <summary>
        /// Appends the numLines lines that follow firstLine and returns the last one added. For
        /// example firstLine 3 and numLines 2 append 4 and 5 and return 5. A count of zero or less
        /// appends nothing and returns firstLine.
        /// </summary>
        public static int AddLinesToMapping(
            List<int> mapping,
            int firstLine,
            int numLines)
        {
            for (int i = 0; i < numLines; i++)
                mapping.Add(++firstLine);

            return firstLine;
        }

        public static void AddVirtualLinesToMapping(
            List<int> mapping,
            int numLines)
        {
            // A count of zero or less appends nothing, so a negative difference in line counts is
            // harmless.
            for (int i = 0; i < numLines; i++)
                mapping.Add(0);
        }
    }
}
