/*
 * Turns the colored diff regions of both sides into vertical summary bars by mapping their line
 * numbers through each side's VirtualMappingIndex. Left-side draws come first in the result,
 * followed by the right-side ones.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public class DiffSummaryDraw
    {
        public int TopLine;
        public int BottomLine;
        public ArgbColor Color;

        public DiffSummaryDraw(int top, int bottom, ArgbColor color)
        {
            TopLine = top;
            BottomLine = bottom;
            Color = color;
        }
    }

    public static class DiffSummaryDrawBuilder
    {
        public static List<DiffSummaryDraw> BuildSummaryDraws(
            List<ColorTextRegion> leftRegions,
            List<int> leftMapping,
            List<ColorTextRegion> rightRegions,
            List<int> rightMapping)
        {
            List<DiffSummaryDraw> summaries = new List<DiffSummaryDraw>();

            summaries.AddRange(BuildForDiffRegions(leftRegions, new VirtualMappingIndex(leftMapping)));
            summaries.AddRange(BuildForDiffRegions(rightRegions, new VirtualMappingIndex(rightMapping)));

            return summaries;
        }

        static List<DiffSummaryDraw> BuildForDiffRegions(
            List<ColorTextRegion> regions,
            VirtualMappingIndex index)
        {
            List<DiffSummaryDraw> regionsResult = new List<DiffSummaryDraw>();

            foreach (ColorTextRegion region in regions)
            {
                // A region whose initial and end lines match covers no lines and is skipped.
                if (region.InitialLine == region.EndLine)
                    continue;

                int from = index.GetLineIndex(region.InitialLine);
                int to = index.GetLineIndex(region.EndLine - 1) + 1;

                DiffSummaryDraw summaryDraw = new DiffSummaryDraw(from, to, region.Color);

                // A draw with a negative mapped bound is dropped instead of drawn.
                if (summaryDraw.TopLine < 0 || summaryDraw.BottomLine < 0)
                    continue;

                regionsResult.Add(summaryDraw);
            }

            return regionsResult;
        }
    }
}
