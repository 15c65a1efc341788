/*
 * Writes the merged text of an automatically resolvable three-way merge to disk.
 * GenerateResultFile checks its inputs, and GenerateResult then walks the conflicts in list order.
 * It copies untouched base lines between conflicts and replaces each conflict's base range with
 * lines drawn from source or destination. Conflict lines come from the first differences block of
 * a contributor: automatic conflicts take that block whole, and resolved conflicts take it line by
 * line following the recorded origins. Line positions are one-based throughout and turn zero-based
 * only in AddFileLine.
 */
using System;
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    public static class AutomaticMergeResultGenerator
    {
        public static void GenerateResultFile(
             TextFile baseFile,
             TextFile srcFile,
             TextFile dstFile,
             ConflictCollection conflicts,
             string resultFilePath,
             Encoding resultEncoding)
        {
            if ((baseFile == null) ||
                (srcFile == null) ||
                (dstFile == null))
                throw new ArgumentNullException("No contributors can be null.");

            if (String.IsNullOrEmpty(resultFilePath))
                throw new ArgumentException("The result file path cannot be empty.");

            // Any conflict that still needs a manual choice stops generation before a result file
            // is created.
            if ((conflicts != null) && conflicts.NumNotAutomaticConflicts != 0)
                throw new Exception(
                  "Not automatic conflics have been found on automatic resolution");

            TextFile resultFile = new TextFile(resultEncoding);

            GenerateResult(
              baseFile, srcFile, dstFile,
              conflicts, resultFile);

            resultFile.SaveAs(resultFilePath);
        }

        static void GenerateResult(
            TextFile baseFile, TextFile srcFile, TextFile dstFile,
            ConflictCollection conflicts, TextFile resultFile)
        {
            // Last base line already accounted for; each copy of base lines starts at conflictEnd
            // + 1.
            int conflictEnd = 0;
            int numLines;

            if (conflicts != null)
            {
                foreach (FileConflict conflict in conflicts.Conflicts)
                {
                    numLines = conflict.GetConflictPreviousPosition() - conflictEnd;

                    AddFileLines(resultFile, baseFile, conflictEnd + 1, numLines);

                    // Conflict types other than Automatic and Resolved add no lines, yet their
                    // base range is still skipped.
                    switch (conflict.Type)
                    {
                        case FileConflictTypes.Automatic:
                            AddLinesInAutomaticConflict(resultFile, srcFile, dstFile, conflict);
                            break;

                        case FileConflictTypes.Resolved:
                            AddLinesInResolvedConflict(resultFile, srcFile, dstFile, conflict);
                            break;
                    }

                    // Base lines up to EndPosition belong to the conflict and are never copied
                    // from base.
                    conflictEnd = conflict.EndPosition;
                }
            }

            // Copies the base tail after the last conflict, or the whole base when there are no
            // conflicts.
            numLines = baseFile.NumElements - conflictEnd;

            if (numLines == 0)
                return;

            AddFileLines(resultFile, baseFile, conflictEnd + 1, numLines);
        }

        static void AddLinesInAutomaticConflict(
            TextFile result, TextFile src, TextFile dst, FileConflict conflict)
        {
            DifferencesBlock block = null;

            // Only the first block is read. Source takes precedence, and destination is used only
            // when source has no block; with neither, the conflict contributes no lines.
            if ((conflict.SrcDifferencesBlocks != null) &&
                (conflict.SrcDifferencesBlocks.Count > 0))
                block = conflict.SrcDifferencesBlocks[0];

            if (block != null)
            {
                AddBlockLines(result, src, block);
                return;
            }

            if ((conflict.DstDifferencesBlocks != null) &&
                (conflict.DstDifferencesBlocks.Count > 0))
                block = conflict.DstDifferencesBlocks[0];

            if (block == null)
                return;

            AddBlockLines(result, dst, block);
        }

        static void AddBlockLines(TextFile result, TextFile contributor, DifferencesBlock block)
        {
            // Added and replaced entries take the contributor line at ComparePosition; any other
            // entry type contributes nothing.
            foreach (ItemDiff diff in block.Differences)
            {
                if (!IsLineNeeded(diff)) // for example, in the case of a deletion
                    continue;

                AddFileLine(result, contributor, diff.ComparePosition);
            }
        }

        static bool IsLineNeeded(ItemDiff diff)
        {
            return diff.DiffType.Equals(DifferenceType.Added)
                || diff.DiffType.Equals(DifferenceType.Replaced);
        }

        static void AddLinesInResolvedConflict(
             TextFile result, TextFile src, TextFile dst, FileConflict conflict)
        {
            DifferencesBlock srcBlock = null;

            if ((conflict.SrcDifferencesBlocks != null) &&
                (conflict.SrcDifferencesBlocks.Count > 0))
                srcBlock = conflict.SrcDifferencesBlocks[0];

            DifferencesBlock dstBlock = null;

            if ((conflict.DstDifferencesBlocks != null) &&
                (conflict.DstDifferencesBlocks.Count > 0))
                dstBlock = conflict.DstDifferencesBlocks[0];

            int srcDifferenceIndex = 0;
            int dstDifferenceIndex = 0;

            // Each origin consumes the next difference of its own side: FromSource reads from the
            // source block and any other origin reads from the destination block. That block must
            // therefore exist and hold enough entries.
            foreach (LineOriginTypes lineOriginType in conflict.LinesOrigins)
            {
                if (lineOriginType.Equals(LineOriginTypes.FromSource))
                {
                    // The index advances even when the entry is skipped below, which keeps each
                    // side's entries aligned with the origins list.
                    ItemDiff diff = srcBlock.Differences[srcDifferenceIndex++];

                    if (!IsLineNeeded(diff))  // for example, in the case of a deletion
                    {
                        continue;
                    }

                    AddFileLine(result, src, diff.ComparePosition);
                    continue;
                }

                ItemDiff dstDiff = dstBlock.Differences[dstDifferenceIndex++];

                if (!IsLineNeeded(dstDiff))  // for example, in the case of a deletion
                {
                    continue;
                }

                AddFileLine(result, dst, dstDiff.ComparePosition);
            }
        }

        static void AddFileLines(
             TextFile result, TextFile contributor,
             int initialLine, int numLines)
        {
            for (int i = 0; i < numLines; i++)
                AddFileLine(result, contributor, initialLine + i);
        }

        static void AddFileLine(
             TextFile result, TextFile file, int line)
        {
            result.AddLine(file.GetString(line - 1));
        }
    }
}
