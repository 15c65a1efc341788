/*
 * Computes text differences between two sides and turns them into drawing data. That data is a
 * mapping of displayed rows to file lines, colored regions for each difference block, and
 * word-level highlights inside changed lines. GenerateDrawingInfo walks the blocks in order,
 * padding each side with virtual rows so both columns stay aligned. It then validates the result
 * with ManagerBaseAsserts before returning it. The other two methods wrap FileDiff calls and log
 * how long they took.
 */
using System.Collections.Generic;

using Codice.LogWrapper;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class TextDiffInfoCalculator
    {
        public static DiffCollection CalculateDifferences(
            IDiffComparable left, IDiffComparable right,
            ComparisonMethodTypes comparisonMethod)
        {
            int debugTick = System.Environment.TickCount;

            DiffCollection collection = FileDiff.CalculateTextDifferences(
                left, right, comparisonMethod);

            mLog.InfoFormat("FileDiff.CalculateTextDifferences: {0} ms ",
                System.Environment.TickCount - debugTick);

            return collection;
        }

        public static List<DifferencesBlock> GenerateDifferencesBlock(
            DiffCollection differences)
        {
            // A null collection yields an empty list. GenerateDrawingInfo handles an empty list in
            // its block branch, not in its null branch.
            if (differences == null)
                return new List<DifferencesBlock>();

            int debugTick = System.Environment.TickCount;

            List<DifferencesBlock> differencesBlocks =
                FileDiff.GenerateDifferencesBlock(differences);

            mLog.InfoFormat("FileDiff.GenerateDifferencesBlock: {0} ms ",
                System.Environment.TickCount - debugTick);

            return differencesBlocks;
        }

        public static DiffDrawingInfo GenerateDrawingInfo(
            List<DifferencesBlock> differencesBlocks,
            IDiffComparable leftFile,
            IDiffComparable rightFile,
            ArgbColor leftTextBoxColor,
            ArgbColor rightTextBoxColor)
        {
            VirtualLinesMapping mappings = new VirtualLinesMapping();
            DiffRegions regionsCreator = new DiffRegions();
            DiffInsideLineRegions insideLineRegionsCreator = new DiffInsideLineRegions();
            ArgbColor diffColorLeft = ColorConfiguration.GetDiffColor(
                leftTextBoxColor);
            ArgbColor insideDiffColorLeft = ColorConfiguration.GetInsideDiffColor(
                diffColorLeft);
            ArgbColor diffColorRight = ColorConfiguration.GetDiffColor(
                rightTextBoxColor);
            ArgbColor insideDiffColorRight = ColorConfiguration.GetInsideDiffColor(
                diffColorRight);

            // primaryLine and secondaryLine hold the last real line emitted on the left and on the
            // right. Mapping lines are 1-based, so 0 means none yet.
            int primaryLine = 0;
            int lastPrimaryLine;
            int secondaryLine = 0;
            int lastSecondaryLine;
            int virtualLines = 0; //the number of virtual lines that we want to add
            int differenceLine = 0;

            if (differencesBlocks != null)
            {
                foreach (DifferencesBlock block in differencesBlocks)
                {
                    virtualLines = block.InitialBasePosition - 1 - primaryLine;
                    if (block.Differences[0].DiffType.Equals(DifferenceType.Added))
                        virtualLines = virtualLines + 1;

                    //Fill actual lines
                    primaryLine = MappingUtils.AddLinesToMapping(
                        mappings.Left, primaryLine, virtualLines);
                    secondaryLine = MappingUtils.AddLinesToMapping(
                        mappings.Right, secondaryLine, virtualLines);

                    // The last* copies advance through the block, while primaryLine and
                    // secondaryLine stay at the line before it and give each block region its
                    // start.
                    lastPrimaryLine = primaryLine;
                    lastSecondaryLine = secondaryLine;

                    foreach (ItemDiff diff in block.Differences)
                    {
                        switch (diff.DiffType)
                        {
                            // Each difference adds one row. Added puts a real right line against a
                            // virtual left row, Removed does the reverse, and Replaced puts a real
                            // line on both sides. Positions are 1-based, so they are passed to
                            // RegionsInsideLineCalculator less one.
                            case DifferenceType.Added:
                                mappings.Right.Add(++lastSecondaryLine);
                                mappings.Left.Add(VirtualLinesMapping.VIRTUAL_LINE);

                                RegionsInsideLineCalculator.CalculateRegionsInsideLine(
                                    insideLineRegionsCreator.Right,
                                    rightFile,
                                    insideDiffColorRight,
                                    diff.ComparePosition - 1,
                                    (IDiffLine)diff.NewData);

                                // Throws if the difference's position does not match the line just
                                // added to the mapping.
                                ManagerBaseAsserts.CheckDifference(
                                    VirtualLinesMapping.VIRTUAL_LINE, lastSecondaryLine, diff);
                                continue;
                            case DifferenceType.Replaced:
                                mappings.Left.Add(++lastPrimaryLine);
                                mappings.Right.Add(++lastSecondaryLine);

                                RegionsInsideLineCalculator.CalculateRegionsInsideLine(
                                    insideLineRegionsCreator,
                                    leftFile,
                                    rightFile,
                                    insideDiffColorLeft,
                                    insideDiffColorRight,
                                    diff.DifferencesInsideDiff,
                                    diff.BasePosition - 1,
                                    diff.ComparePosition - 1);

                                ManagerBaseAsserts.CheckDifference(
                                    lastPrimaryLine, lastSecondaryLine, diff);
                                continue;
                            case DifferenceType.Removed:
                                mappings.Left.Add(++lastPrimaryLine);
                                mappings.Right.Add(VirtualLinesMapping.VIRTUAL_LINE);

                                RegionsInsideLineCalculator.CalculateRegionsInsideLine(
                                    insideLineRegionsCreator.Left,
                                    leftFile,
                                    insideDiffColorLeft,
                                    diff.BasePosition - 1,
                                    (IDiffLine)diff.OldData);

                                ManagerBaseAsserts.CheckDifference(
                                    lastPrimaryLine, VirtualLinesMapping.VIRTUAL_LINE, diff);

                                //skip over to the next one difference if there is one
                                continue;
                        }
                    }

                    // A region runs from the line before the block to its last line, so an
                    // Added-only block gives a left region whose InitialLine equals EndLine.
                    regionsCreator.Left.Add(new ColorTextRegion(
                        primaryLine, lastPrimaryLine, diffColorLeft));

                    //save the color to the right list
                    regionsCreator.Right.Add(new ColorTextRegion(
                        secondaryLine, lastSecondaryLine, diffColorRight));

                    // The next block's unchanged lines continue after this block's last lines.
                    primaryLine = lastPrimaryLine;
                    secondaryLine = lastSecondaryLine;
                }

                //Fill the remaining lines of both lists (to reach MappingSize)
                virtualLines = leftFile.NumElements - primaryLine;

                // Both sides receive the same count of trailing lines, taken from the left file.
                // CheckMappingLines below throws if the right side does not then end exactly at
                // its file's last line.
                MappingUtils.AddLinesToMapping(mappings.Left, primaryLine, virtualLines);
                MappingUtils.AddLinesToMapping(mappings.Right, secondaryLine, virtualLines);
            }

            else //the differences blocks were not build
            {
                // Without blocks, each side maps all its own lines and the shorter side is padded
                // with virtual rows; a negative count adds none. With 5 left lines and 3 right
                // lines, the left gets 1–5 and the right gets 1–3 plus two virtual rows.
                MappingUtils.AddLinesToMapping(
                    mappings.Left, differenceLine, leftFile.NumElements);

                MappingUtils.AddVirtualLinesToMapping(mappings.Left,
                    rightFile.NumElements - leftFile.NumElements);

                MappingUtils.AddLinesToMapping(
                    mappings.Right, differenceLine, rightFile.NumElements);

                MappingUtils.AddVirtualLinesToMapping(mappings.Right,
                    leftFile.NumElements - rightFile.NumElements);
            }

            // Equal row counts and complete, ordered line sequences are required before the
            // mapping is handed to DiffDrawingInfo.
            ManagerBaseAsserts.CheckMappingsSizes(mappings.Left, mappings.Right);
            ManagerBaseAsserts.CheckMappingLines(mappings.Left, leftFile);
            ManagerBaseAsserts.CheckMappingLines(mappings.Right, rightFile);

            return new DiffDrawingInfo(mappings, regionsCreator, insideLineRegionsCreator);
        }

        /// <summary>
        /// Shared logger that receives the timing messages of both FileDiff wrappers.
        /// </summary>
        static readonly Codice.LogWrapper.ILog mLog =
            LogManager.GetLogger("Mergetool");
    }
}
