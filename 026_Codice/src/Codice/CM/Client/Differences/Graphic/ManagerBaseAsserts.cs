/*
 * Checks the consistency of the row-to-line mappings built when drawing a two-side text diff. Each
 * failure throws a plain Exception whose message describes the mismatch.
 * TextDiffInfoCalculator.GenerateDrawingInfo calls CheckDifference as it emits each changed row,
 * and calls the two mapping checks once the mappings are complete. A mapping that fails these
 * checks never reaches a DiffDrawingInfo.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    internal static class ManagerBaseAsserts
    {
        /// <summary>
        /// Both sides need one entry per displayed row, so their counts have to match.
        /// </summary>
        internal static void CheckMappingsSizes(
            List<int> leftMappings,
            List<int> rightMappings)
        {
            if (leftMappings.Count == rightMappings.Count)
                return;

            throw new Exception("All mapping haven't got the same size.");
        }

        /// <summary>
        /// Reads the mapping in order, skipping virtual rows, and requires the real line numbers to
        /// be consecutive and to end at the file's element count. For a 3-line file, [1, virtual,
        /// 2, 3] passes, [1, 3] throws the lost-lines error and [1, 2] throws as one line short.
        /// </summary>
        internal static void CheckMappingLines(
            List<int> mapping,
            IDiffComparable file)
        {
            // -1 marks that no real line has been seen yet, so the ordering checks start with the
            // second real line.
            int lastLine = -1;

            foreach (int line in mapping)
            {
                if (line == VirtualLinesMapping.VIRTUAL_LINE)
                    continue;

                if (lastLine != -1)
                {
                    if (line < lastLine)
                    {
                        string error = string.Format(
                            "Unordered mapping line {0}, the previous line is {1}.",
                            line, lastLine);

                        throw new Exception(error);
                    }

                    if (line == lastLine)
                    {
                        string error = string.Format(
                           "The line {0} is already in mapping.", line);

                        throw new Exception(error);
                    }

                    // A jump of more than one means some file lines have no row in the view.
                    if (line > (lastLine + 1))
                    {
                        string error = string.Format(
                           "The lines between {0} y {1} are lost in mapping.",
                            lastLine, line);

                        throw new Exception(error);
                    }
                }

                // Mapping lines are 1-based, while GetElement takes a 0-based index. An element
                // equal to string.Empty is reported as a line that was not found.
                if (file.GetElement(line - 1).Equals(string.Empty))
                {
                    string error = string.Format(
                        "The line {0} is not found in TextFile.", line);

                    throw new Exception(error);
                }

                lastLine = line;
            }

            // An empty or all-virtual mapping is accepted only for a file with no elements.
            if (lastLine == -1)
            {
                if (file.NumElements != 0)
                {
                    string error = string.Format(
                        "The mapping haven't got all the file lines. Have {0} lines less.",
                        file.NumElements);

                    throw new Exception(error);
                }

                return;
            }

            // After the loop the last real line must equal NumElements exactly. The two branches
            // report a short or a long mapping, with the difference as the count.
            if (file.NumElements > lastLine)
            {
                string error = string.Format(
                    "The mapping haven't got all the file lines. Have {0} lines less.",
                    file.NumElements - lastLine);

                throw new Exception(error);
            }

            if (lastLine > file.NumElements)
            {
                string error = string.Format(
                    "The mapping have got more lines that the real file lines. Have {0} more lines.",
                    lastLine - file.NumElements);

                throw new Exception(error);
            }
        }

        /// <summary>
        /// Checks that a difference's 1-based positions match the mapping lines the caller has just
        /// emitted for it. Added checks only the new side, Removed only the old side, and Replaced
        /// both. Any other DiffType passes without a check.
        /// </summary>
        internal static void CheckDifference(
            int oldMappingLine,
            int newMappingLine,
            ItemDiff diff)
        {
            switch (diff.DiffType)
            {
                case DifferenceType.Added:
                    if (diff.ComparePosition != newMappingLine)
                    {
                        string error = string.Format(
                            "The added line in mapping {0} isn't the same that the added line indicated by the difference {1}.",
                            newMappingLine, diff.ComparePosition);
                        throw new Exception(error);
                    }
                    break;
                case DifferenceType.Removed:
                    if (diff.BasePosition != oldMappingLine)
                    {
                        string error = string.Format(
                            "The removed line in mapping {0} isn't the same that the added line indicated by the difference {1}.",
                            oldMappingLine, diff.BasePosition);
                        throw new Exception(error);
                    }
                    break;
                case DifferenceType.Replaced:
                    if (diff.ComparePosition != newMappingLine &&
                        diff.ComparePosition != newMappingLine)
                    {
                        string error = string.Format(
                            "The repalced line in mapping (old {0},new {1}) isn't the same that the added line indicated by the difference (old {2}, new {3}).",
                            oldMappingLine, newMappingLine, diff.BasePosition, diff.ComparePosition);
                        throw new Exception(error);
                    }

                    // For Replaced the new side is compared first, so when both sides differ the
                    // message names the new line.
                    if (diff.ComparePosition != newMappingLine)
                    {
                        string error = string.Format(
                            "The replaced new line in mapping {0} isn't the same that the added line indicated by the difference {1}.",
                            newMappingLine, diff.ComparePosition);
                        throw new Exception(error);
                    }
                    if (diff.BasePosition != oldMappingLine)
                    {
                        string error = string.Format(
                            "The replaced old line in mapping {0} isn't the same that the added line indicated by the difference {1}.",
                            oldMappingLine, diff.BasePosition);
                        throw new Exception(error);
                    }
                    break;
            }
        }
    }
}
