/*
 * Computes in-line highlight regions for a moved item, shown as one string made of the old path, a
 * separator and the new path. CalculateDiffsForMoved covers the whole old path with the delete
 * color and the whole new path with the add color. It then adds darker regions for each word-level
 * difference, shifting new-path columns past the old path and the separator.
 * CalculateContiguousDiffsForMoved sorts these overlapping regions and flattens them into a
 * gap-free sequence, filling any gaps with regions that have no color.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class DiffsForMovedCalculator
    {
        public static List<ColorInsideLineTextRegion> CalculateDiffsForMoved(
            string oldPath,
            string newPath,
            string separator)
        {
            // Deletes use the base color and adds use the source color, each at alpha 90; the
            // inside variants are darkened by 20 per channel and drawn at alpha 165.
            ArgbColor deleteDiffColor = ColorConfiguration.GetDiffColor(
                ColorConfiguration.Value.BaseColor);
            ArgbColor addDiffColor = ColorConfiguration.GetDiffColor(
                ColorConfiguration.Value.SourceColor);
            ArgbColor deleteInsideColor = ColorConfiguration.GetInsideDiffColor(
                deleteDiffColor);
            ArgbColor addInsideColor = ColorConfiguration.GetInsideDiffColor(
                addDiffColor);

            // NotIgnore keeps all whitespace, so every character difference between the two paths
            // counts.
            LineComparable oldPath_ByWords = new LineComparable(
                oldPath, ComparisonMethodTypes.NotIgnore, false);
            LineComparable newPath_ByWords = new LineComparable(
                newPath, ComparisonMethodTypes.NotIgnore, false);

            DiffCollection diffs = FileDiff.CalculateDifferences(
                oldPath_ByWords, newPath_ByWords);

            List<ColorInsideLineTextRegion> regionsList = new List<ColorInsideLineTextRegion>();
            // The ends of the whole-path regions are inclusive column indexes, hence Length - 1.
            regionsList.Add(new ColorInsideLineTextRegion(
                deleteDiffColor, 0, oldPath.Length - 1));
            regionsList.Add(new ColorInsideLineTextRegion(
                addDiffColor, GetNewDataIndex(0, oldPath, separator),
                GetNewDataIndex(newPath.Length - 1, oldPath, separator)));

            // When there are no differences, only the two whole-path regions are returned.
            if (diffs == null)
                return regionsList;

            for (int i = 0; i < diffs.Count; i++)
            {
                ItemDiff item = diffs[i];

                // An added word marks only the new path, a removed word only the old path, and a
                // replaced word marks both.
                if (item.DiffType == DifferenceType.Added)
                {
                    Word newData = (Word)item.NewData;
                    regionsList.Add(new ColorInsideLineTextRegion(addInsideColor,
                        GetNewDataIndex(newData.InitialPosition, oldPath, separator),
                        GetNewDataIndex(newData.EndPosition, oldPath, separator)));
                }

                if (item.DiffType == DifferenceType.Replaced)
                {
                    Word oldData = (Word)item.OldData;
                    Word newData = (Word)item.NewData;

                    regionsList.Add(new ColorInsideLineTextRegion(
                        deleteInsideColor,
                        oldData.InitialPosition, oldData.EndPosition));

                    regionsList.Add(new ColorInsideLineTextRegion(addInsideColor,
                        GetNewDataIndex(newData.InitialPosition, oldPath, separator),
                        GetNewDataIndex(newData.EndPosition, oldPath, separator)));
                }

                if (item.DiffType == DifferenceType.Removed)
                {
                    Word oldData = (Word)item.OldData;
                    regionsList.Add(new ColorInsideLineTextRegion(deleteInsideColor,
                        oldData.InitialPosition, oldData.EndPosition));
                }
            }

            return regionsList;
        }

        public static List<ColorInsideLineTextRegion> CalculateContiguousDiffsForMoved(
            string oldPath,
            string newPath,
            string separator)
        {
            return GetContiguousRegions(CalculateDiffsForMoved(oldPath, newPath, separator));
        }

        static List<ColorInsideLineTextRegion> GetContiguousRegions(
            List<ColorInsideLineTextRegion> regions)
        {
            // Sorts by start column, and for equal starts puts the longer region first, so an
            // enclosing whole-path region comes before the regions inside it.
            regions.Sort(delegate (ColorInsideLineTextRegion x, ColorInsideLineTextRegion y)
            {
                return x.InitialColumn == y.InitialColumn
                    ? y.EndColumn.CompareTo(x.EndColumn)
                    : x.InitialColumn.CompareTo(y.InitialColumn);
            });

            List<ColorInsideLineTextRegion> newRegions = new List<ColorInsideLineTextRegion>();
            int currentColumn = 0;

            foreach (ColorInsideLineTextRegion item in regions)
            {
                // Turns the inclusive end into an exclusive one; this changes the region object
                // itself.
                item.EndColumn++;

                //Equal initial
                if (item.InitialColumn == currentColumn)
                {
                    newRegions.Add(item);
                    currentColumn = item.EndColumn;
                    continue;
                }

                //New initial
                if (item.InitialColumn > currentColumn)
                {
                    // A gap before the region is filled with a null-colored region, so the output
                    // covers every column without holes.
                    newRegions.Add(new ColorInsideLineTextRegion(null, currentColumn, item.InitialColumn));
                    newRegions.Add(item);
                    currentColumn = item.EndColumn;
                    continue;
                }

                //Insertion before
                if (item.InitialColumn < currentColumn)
                {
                    // Example: after [0,8) in the delete color, an inner region [2,5) shortens it
                    // to [0,2) and is appended, and [5,8) is then added in the delete color; a
                    // new-path region starting at 12 later gets a null filler [8,12).
                    int last = newRegions.Count - 1;
                    // The previous color is read before the last region may be replaced, so the
                    // tail after the inner region can reuse it.
                    ArgbColor lastColor = newRegions[last].Color;

                    //Equals Initial
                    if (newRegions[last].InitialColumn == item.InitialColumn)
                    {
                        // A region starting at the same column replaces the previous one, which
                        // the sort order makes at least as long.
                        newRegions[last] = item;
                    }
                    else
                    {
                        //Previous ends in item.Initial
                        newRegions[last].EndColumn = item.InitialColumn;
                        newRegions.Add(item);
                    }
                    //End column
                    if (item.EndColumn == currentColumn)
                        continue;

                    // The rest of the covering region after this one keeps the covering region's
                    // color.
                    newRegions.Add(new ColorInsideLineTextRegion(lastColor, item.EndColumn, currentColumn));
                }
            }

            return newRegions;
        }

        static int GetNewDataIndex(int index, string oldPath, string separator)
        {
            // Shifts a new-path index past the old path and the separator; with an 8-character old
            // path and a 4-character separator, index 0 becomes 12.
            return oldPath.Length + separator.Length + index;
        }
    }
}
