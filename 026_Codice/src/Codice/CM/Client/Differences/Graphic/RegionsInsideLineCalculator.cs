/*
 * Turns line contents and word-level differences into highlighted column ranges, stored in
 * dictionaries keyed by line number. The first overload marks a whole added or removed line. The
 * second merges adjacent changed words of a replaced line into runs for each side. Both end in
 * AddColorInsideLineRegion, which shifts the columns by the line's trimmed-whitespace count before
 * storing them.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class RegionsInsideLineCalculator
    {
        public static void CalculateRegionsInsideLine(
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions,
            IDiffComparable file,
            ArgbColor color,
            int line,
            IDiffLine diffLine)
        {
            // TrimEnd with an empty array trims trailing white space, terminator included, and the
            // end column is inclusive. So "abc\n" becomes "abc", length 3, and the region spans
            // columns 0 to 2. An empty or all-white-space line gives -1 and adds nothing.
            int textLength = diffLine.Content.TrimEnd(
                new char[]{}).
                    Length - 1; // End line terminator

            if (textLength < 0)
                return;

            AddColorInsideLineRegion(
                insideLineRegions,
                file,
                color,
                line,
                0,
                textLength);
        }

        public static void CalculateRegionsInsideLine(
            DiffInsideLineRegions insideLineRegions,
            IDiffComparable leftFile,
            IDiffComparable rightFile,
            ArgbColor leftColor,
            ArgbColor rightColor,
            DiffCollection differencesInsideDiff,
            int leftLine,
            int rightLine)
        {
            if (differencesInsideDiff == null ||
                differencesInsideDiff.Count == 0)
                return;

            // -2 means no run is open on that side. It also keeps lastEnd + 1 at -1, so the first
            // word is never taken as adjacent.
            int lastRegionLeftColumn = -2;
            int lastRegionLeftEndColumn = -2;
            int lastRegionRightColumn = -2;
            int lastRegionRightEndColumn = -2;
            Word word;

            foreach (ItemDiff diff in differencesInsideDiff)
            {
                // The left side reads OldData for every type except Added, and the right side
                // reads NewData for every type except Removed.
                if (diff.DiffType != DifferenceType.Added)
                {
                    word = diff.OldData as Word;

                    // A terminator word adds no highlight. The continue also skips the right side
                    // of the same diff.
                    if (LineRangeFinder.IsLineTerminator(word.WordContent))
                        continue;

                    // A word that starts right after the open run's end extends that run.
                    // Otherwise the open run is flushed and a new one begins. Words at 0–2, 3–5
                    // and 8–9 give the regions 0–5 and 8–9.
                    if (word.InitialPosition != lastRegionLeftEndColumn + 1)
                    {
                        if (lastRegionLeftEndColumn != -2)
                        {
                            AddColorInsideLineRegion(
                                insideLineRegions.Left,
                                leftFile,
                                leftColor,
                                leftLine,
                                lastRegionLeftColumn,
                                lastRegionLeftEndColumn);
                        }

                        lastRegionLeftColumn = word.InitialPosition;
                    }

                    lastRegionLeftEndColumn = word.EndPosition;
                }

                if (diff.DiffType != DifferenceType.Removed)
                {
                    word = diff.NewData as Word;

                    if (LineRangeFinder.IsLineTerminator(word.WordContent))
                        continue;

                    if (word.InitialPosition != lastRegionRightEndColumn + 1)
                    {
                        if (lastRegionRightEndColumn != -2)
                        {
                            AddColorInsideLineRegion(
                                insideLineRegions.Right,
                                rightFile,
                                rightColor,
                                rightLine,
                                lastRegionRightColumn,
                                lastRegionRightEndColumn);
                        }

                        lastRegionRightColumn = word.InitialPosition;
                    }

                    lastRegionRightEndColumn = word.EndPosition;
                }
            }

            // Flushes the runs still open after the last diff.
            if (lastRegionLeftEndColumn != -2)
            {
                AddColorInsideLineRegion(
                    insideLineRegions.Left,
                    leftFile,
                    leftColor,
                    leftLine,
                    lastRegionLeftColumn,
                    lastRegionLeftEndColumn);
            }

            if (lastRegionRightEndColumn != -2)
            {
                AddColorInsideLineRegion(
                    insideLineRegions.Right,
                    rightFile,
                    rightColor,
                    rightLine,
                    lastRegionRightColumn,
                    lastRegionRightEndColumn);
            }
        }

        /// <summary>
        /// Shifts both columns by the line's GetTrimmedWhiteSpacesCount; a count of 4 turns 0–2
        /// into 4–6. Then appends the region to that line's list, creating the list on first use.
        /// </summary>
        static void AddColorInsideLineRegion(
            Dictionary<int, List<ColorInsideLineTextRegion>> regions,
            IDiffComparable file,
            ArgbColor color,
            int line,
            int initialPosition,
            int endPosition)
        {
            int trimmedWhiteSpaces = GetTrimmedWhiteSpacesCount(file, line);

            ColorInsideLineTextRegion region =
                new ColorInsideLineTextRegion(
                    color,
                    initialPosition + trimmedWhiteSpaces,
                    endPosition + trimmedWhiteSpaces);

            List<ColorInsideLineTextRegion> lineRegions;
            if (regions.TryGetValue(line, out lineRegions))
            {
                lineRegions.Add(region);
            }
            else
            {
                lineRegions = new List<ColorInsideLineTextRegion>();
                lineRegions.Add(region);
                regions.Add(line, lineRegions);
            }
        }

        /// <summary>
        /// Any file that is not a DiffComparableContent is cast to TextFile, so other
        /// IDiffComparable types throw InvalidCastException here.
        /// </summary>
        static int GetTrimmedWhiteSpacesCount(IDiffComparable file, int line)
        {
            if (file is DiffComparableContent)
                return ((DiffComparableContent)file).GetTrimmedWhiteSpacesCount(line);

            return ((TextFile)file).GetTrimmedWhiteSpacesCount(line);
        }
    }
}
