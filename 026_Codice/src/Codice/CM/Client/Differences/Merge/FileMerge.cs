/*
 * Builds the list of merge conflicts from two sets of differences against a shared base, one from
 * the source contributor and one from the destination contributor. GenerateFileMerge turns each
 * side into differences blocks, and GenerateConflictsFromBoth then sweeps both block lists at
 * once, grouping blocks of the two sides whose base ranges overlap or touch into one conflict.
 * Under Forced resolution, ResolveConflicts tries to split each not automatic conflict into
 * one-sided automatic pieces and Resolved pieces whose lines carry their origin. FoundMoveText
 * separately searches the other conflicts for one conflict's base text, and FileMergeAssert
 * validates the built list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.CM.Client.Differences.Merge
{
    public class FileMerge
    {
        /// <summary>
        /// Each DiffCollection is grouped into blocks by FileDiff.GenerateDifferencesBlock, and the
        /// block-based overload below does the rest.
        /// </summary>
        public static ConflictCollection GenerateFileMerge(
            DiffCollection srcDifferences, DiffCollection dstDifferences,
            MergeResolutionType type, bool bSplitConflicBlock)
        {
            List<DifferencesBlock> source = FileDiff.GenerateDifferencesBlock(srcDifferences);
            List<DifferencesBlock> destination = FileDiff.GenerateDifferencesBlock(dstDifferences);

            return GenerateFileMerge(source, destination, type, bSplitConflicBlock);
        }

        /// <summary>
        /// Null and empty lists are treated alike. With changes on one side only, every block
        /// becomes an automatic conflict. With changes on both sides, blocks are grouped by
        /// GenerateConflictsFromBoth. When the resolution type keeps only one contributor,
        /// NumNotAutomaticConflicts is overwritten with the full conflict count.
        /// </summary>
        public static ConflictCollection GenerateFileMerge(
            List<DifferencesBlock> srcDifferencesBlock,
            List<DifferencesBlock> dstDifferencesBlock,
            MergeResolutionType type, bool bSplitConflicBlock)
        {
            ConflictCollection conflicts = null;

            if ((srcDifferencesBlock == null || srcDifferencesBlock.Count == 0) &&
                (dstDifferencesBlock == null || dstDifferencesBlock.Count == 0))
            {
                conflicts = new ConflictCollection();
                return conflicts;
            }
            else if (srcDifferencesBlock == null || srcDifferencesBlock.Count == 0)
            {
                // Only the destination changed, so each of its blocks becomes an automatic
                // conflict that carries only destination data.
                conflicts = GenerateConflictsFromOne(dstDifferencesBlock, false);
                if (type.Equals(MergeResolutionType.OnlySrc))
                {
                    // All the automatic conflicts are banned, when we want to keep
                    // only the modified content
                    conflicts.NumNotAutomaticConflicts = conflicts.Conflicts.Count;
                }
                return conflicts;
            }
            else if (dstDifferencesBlock == null || dstDifferencesBlock.Count == 0)
            {
                // Mirror of the branch above with the sides swapped; here OnlyDst is the type that
                // would discard these source changes.
                conflicts = GenerateConflictsFromOne(srcDifferencesBlock, true);
                if (type.Equals(MergeResolutionType.OnlyDst))
                {
                    // All the automatic conflicts are banned, when we want to keep
                    // only the modified content
                    conflicts.NumNotAutomaticConflicts = conflicts.Conflicts.Count;
                }
                return conflicts;
            }
            else
            {
                // Both sides changed. Overlapping blocks are grouped, and a group is NotAutomatic
                // unless both sides hold the same single change.
                conflicts = GenerateConflictsFromBoth(
                    srcDifferencesBlock, dstDifferencesBlock, bSplitConflicBlock);

                // For these types the count is forced to the number of conflicts, and Forced
                // resolution is never attempted because this branch returns first.
                if (type.Equals(MergeResolutionType.OnlyOne) ||
                    type.Equals(MergeResolutionType.OnlyDst) ||
                    type.Equals(MergeResolutionType.OnlySrc))
                {
                    // All the automatic conflicts are banned, when we want to keep
                    // only the modified content
                    conflicts.NumNotAutomaticConflicts = conflicts.Conflicts.Count;
                    // Validation runs on both exits of the both-sides branch; the one-sided
                    // branches above return without it.
                    FileMergeAssert.CheckConflicts(conflicts);
                    return conflicts;
                }

                // Only Forced attempts to split not automatic conflicts; any other type keeps the
                // grouping as built. ResolveConflicts lowers NumNotAutomaticConflicts by one for
                // each conflict it replaces.
                if (type.Equals(MergeResolutionType.Forced))
                {
                    // The automatic conflicts are resolved. The conflicts
                    // are improved.
                    if (conflicts.NumNotAutomaticConflicts > 0)
                        ResolveConflicts(ref conflicts);
                }
            }

            FileMergeAssert.CheckConflicts(conflicts);
            return conflicts;
        }

        /// <summary>
        /// Each block yields one automatic conflict spanning that block's own base range. The
        /// source flag chooses which side of the FileConflict receives the block, and the other
        /// side is null. An empty list yields an empty collection.
        /// </summary>
        public static ConflictCollection GenerateConflictsFromOne(List<DifferencesBlock> differencesBlock, bool source)
        {
            ConflictCollection conflicts = new ConflictCollection();

            foreach (DifferencesBlock block in differencesBlock)
            {
                if (source)
                    AddAutomaticConflict(block, null, block.InitialBasePosition, block.EndBasePosition, ref conflicts);
                else
                    AddAutomaticConflict(null, block, block.InitialBasePosition, block.EndBasePosition, ref conflicts);
            }

            return conflicts;
        }

        /// <summary>
        /// Two-pointer sweep over both block lists, read in list order and compared by base
        /// position. The current group holds the source and destination blocks gathered so far. A
        /// newly read block joins only if it overlaps or touches the last block of the other side's
        /// group, so same-side blocks are linked only through a block of the other side. When
        /// neither pending block joins, AddConflict emits the group and the earlier pending block
        /// starts the next one. A one-sided group therefore never holds more than one block.
        /// </summary>
        public static ConflictCollection GenerateConflictsFromBoth(
            List<DifferencesBlock> srcDifferencesBlock,
            List<DifferencesBlock> dstDifferencesBlock, bool bSplitConflicBlock)
        {
            ConflictCollection conflicts = new ConflictCollection();
            int srcIndex = 0;
            int dstIndex = 0;

            DifferencesBlock srcBlock = null;
            DifferencesBlock dstBlock = null;

            List<DifferencesBlock> srcBlocksInCurrentConflict = new List<DifferencesBlock>();
            List<DifferencesBlock> dstBlocksInCurrentConflict = new List<DifferencesBlock>();

            // Each flag means the pending block on that side was placed in a group and the next
            // one must be read; the loop keeps running while either flag is set.
            bool bReadNewSrcBlock = true;
            bool bReadNewDstBlock = true;

            do
            {
                if (bReadNewSrcBlock)
                {
                    bReadNewSrcBlock = false;
                    // GetDifferencesBlock returns null past the end, so an exhausted side keeps a
                    // null pending block from here on.
                    srcBlock = GetDifferencesBlock(srcDifferencesBlock, srcIndex++);
                }
                if (bReadNewDstBlock)
                {
                    bReadNewDstBlock = false;
                    dstBlock = GetDifferencesBlock(dstDifferencesBlock, dstIndex++);
                }

                // The source block is tested against the destination group and the destination
                // block against the source group. Both tests run before any flush, so two blocks
                // can extend the same group in one pass.
                if (IsBlockInCurrentConflict(
                    srcBlock, dstBlocksInCurrentConflict, bSplitConflicBlock))
                {
                    srcBlocksInCurrentConflict.Add(srcBlock);
                    bReadNewSrcBlock = true;
                }
                if (IsBlockInCurrentConflict(
                    dstBlock, srcBlocksInCurrentConflict, bSplitConflicBlock))
                {
                    dstBlocksInCurrentConflict.Add(dstBlock);
                    bReadNewDstBlock = true;
                }

                // While the group is still growing, nothing is emitted and no new group is
                // started; the next blocks are read first.
                if (bReadNewSrcBlock || bReadNewDstBlock)
                {
                    continue;
                }

                // Neither pending block joins, so the current group is complete. It is emitted,
                // and fresh lists start the next group.
                if (srcBlocksInCurrentConflict.Count > 0 || dstBlocksInCurrentConflict.Count > 0)
                {
                    AddConflict(srcBlocksInCurrentConflict, dstBlocksInCurrentConflict, conflicts);
                    srcBlocksInCurrentConflict = new List<DifferencesBlock>();
                    dstBlocksInCurrentConflict = new List<DifferencesBlock>();
                }

                // Both sides are exhausted and both flags are still false, so this continue
                // reaches the loop condition and ends the sweep.
                if (srcBlock == null && dstBlock == null)
                    continue;

                // With one side exhausted, the remaining block of the other side starts a group on
                // its own.
                if (srcBlock == null)
                {
                    dstBlocksInCurrentConflict.Add(dstBlock);
                    bReadNewDstBlock = true;
                    continue;
                }
                if (dstBlock == null)
                {
                    srcBlocksInCurrentConflict.Add(srcBlock);
                    bReadNewSrcBlock = true;
                    continue;
                }

                // Both pending blocks exist, so the one starting first opens the next group alone
                // and the other is tested against it on the next pass. Example: a source block at
                // base 4 and a destination block at base 9 put the source block in the group
                // first.
                if (IsBlockStartingBeforeThan(srcBlock, dstBlock))
                {
                    srcBlocksInCurrentConflict.Add(srcBlock);
                    bReadNewSrcBlock = true;
                    continue;
                }
                if (IsBlockStartingBeforeThan(dstBlock, srcBlock))
                {
                    dstBlocksInCurrentConflict.Add(dstBlock);
                    bReadNewDstBlock = true;
                    continue;
                }

                // Neither block starts before the other, so both open the group together.
                srcBlocksInCurrentConflict.Add(srcBlock);
                dstBlocksInCurrentConflict.Add(dstBlock);
                bReadNewSrcBlock = true;
                bReadNewDstBlock = true;
            } while (bReadNewSrcBlock || bReadNewDstBlock);

            if (srcBlocksInCurrentConflict.Count > 0 || dstBlocksInCurrentConflict.Count > 0)
            {
                AddConflict(srcBlocksInCurrentConflict, dstBlocksInCurrentConflict, conflicts);
            }

            return conflicts;
        }

        /// <summary>
        /// Orders blocks by InitialBasePosition. On equal positions, a block whose first diff is
        /// Added never counts as starting first, and a block counts as starting first only when the
        /// other one begins with Added. Two Added-first blocks, or two blocks that both begin
        /// otherwise, tie, and neither starts first.
        /// </summary>
        static bool IsBlockStartingBeforeThan(
            DifferencesBlock block, DifferencesBlock blockToCompare)
        {
            if (block.InitialBasePosition > blockToCompare.InitialBasePosition)
                return false;

            if (block.InitialBasePosition < blockToCompare.InitialBasePosition)
                return true;

            // block.InitialBasePosition == blockToCompare.InitialBasePosition

            if (block.Differences[0].DiffType == DifferenceType.Added)
                return false;

            return (blockToCompare.Differences[0].DiffType == DifferenceType.Added);
        }

        /// <summary>
        /// Returns null once blockIndex reaches the end of the list, which the sweep treats as that
        /// side being exhausted.
        /// </summary>
        static DifferencesBlock GetDifferencesBlock(
            List<DifferencesBlock> differencesBlock, int blockIndex)
        {
            if (blockIndex < differencesBlock.Count)
                return differencesBlock[blockIndex];

            return null;
        }

        /// <summary>
        /// Decides whether block joins by comparing it with the last block of the other side's
        /// group. Starting before that block's end always joins. Starting exactly at the end joins
        /// unless the block is only blank added lines; with bSplitConflicBlock it also fails to
        /// join when it begins with Added. Starting exactly one past the end joins only without
        /// splitting, and only when the last block ends with Added, this block does not begin with
        /// Added, and the last block is not only blank added lines.
        /// </summary>
        static bool IsBlockInCurrentConflict(
            DifferencesBlock block,
            List<DifferencesBlock> blocksInCurrrentConflict,
            bool bSplitConflicBlock)
        {
            if (block == null || blocksInCurrrentConflict.Count == 0)
                return false;

            DifferencesBlock lastBlock =
                blocksInCurrrentConflict[blocksInCurrrentConflict.Count - 1];

            // Example: if the last block spans base 10 to 15, a block starting at 12 overlaps it
            // and joins.
            if (block.InitialBasePosition < lastBlock.EndBasePosition)
                return true;

            if (block.InitialBasePosition > lastBlock.EndBasePosition)
            {
                if (bSplitConflicBlock)
                    return false;

                // Example: with the last block ending at 15, a block starting at 17 is left out,
                // while one starting at 16 goes on to the checks below.
                if (block.InitialBasePosition > lastBlock.EndBasePosition + 1)
                    return false;

                ItemDiff lastDiff = lastBlock.Differences[lastBlock.Differences.Count - 1];

                if (!DifferenceType.Added.Equals(lastDiff.DiffType))
                    return false;

                if (DifferenceType.Added.Equals(block.Differences[0].DiffType))
                    return false;

                return !IsEmptyAddedBlock(lastBlock);
            }

            // block.InitialBasePosition == lastBlock.EndBasePosition

            if (IsEmptyAddedBlock(block))
                return false;

            if (!bSplitConflicBlock)
                return true;

            return !DifferenceType.Added.Equals(block.Differences[0].DiffType);
        }

        /// <summary>
        /// True when every diff is an Added line whose new text is empty or whitespace; a block
        /// with no diffs also counts. Each NewData is cast to IDiffLine to read its content.
        /// </summary>
        static bool IsEmptyAddedBlock(DifferencesBlock differencesBlock)
        {
            foreach (ItemDiff diff in differencesBlock.Differences)
            {
                if (!DifferenceType.Added.Equals(diff.DiffType))
                    return false;

                if (!IsEmptyLine(((IDiffLine)diff.NewData).Content))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Lines holding only whitespace count as empty.
        /// </summary>
        static bool IsEmptyLine(string line)
        {
            return (line.Trim() == string.Empty);
        }

        /// <summary>
        /// Add a conflicts in the conflicts collection using a set of src blocks
        /// and a set of dst blocks.
        /// </summary>
        /// <param name="srcBlocks">The src blocks.</param>
        /// <param name="dstBlocks">The dst blocks.</param>
        /// <param name="conflicts">The collection of conflicts.</param>
        static void AddConflict(
            List<DifferencesBlock> srcBlocks, List<DifferencesBlock> dstBlocks,
            ConflictCollection conflicts)
        {
            // Routes by which side has blocks. The sweep calls this only when at least one list is
            // non-empty.
            if (srcBlocks.Count == 0)
            {
                AddConflictFromOne(dstBlocks, conflicts, false);
                return;
            }

            if (dstBlocks.Count == 0)
            {
                AddConflictFromOne(srcBlocks, conflicts, true);
                return;
            }

            AddConflictFromBoth(srcBlocks, dstBlocks, conflicts);
        }

        /// <summary>
        /// Add a conflict using one contributor in the conflicts collection.
        /// </summary>
        /// <param name="blocks">The blocks.</param>
        /// <param name="conflicts">The collection of conflicts.</param>
        /// <param name="isSourceContributor">Indicates if the contributor is the src contributor.</param>
        static void AddConflictFromOne(List<DifferencesBlock> blocks, ConflictCollection conflicts,
            bool isSourceContributor)
        {
            if (blocks == null || conflicts == null)
                throw new ArgumentNullException(
                    "Neither the blocks nor the conflicts can be null.");

            // A one-sided group from the sweep holds a single block, so the first block's base
            // range becomes the conflict's range. The list is copied, so the conflict keeps its
            // own list.
            DifferencesBlock block = blocks[0];

            FileConflict conflict;

            if (isSourceContributor)
            {
                conflict = new FileConflict(new List<DifferencesBlock>(blocks), null,
                    block.InitialBasePosition, block.EndBasePosition, FileConflictTypes.Automatic);
            }
            else
            {
                conflict = new FileConflict(null, new List<DifferencesBlock>(blocks),
                    block.InitialBasePosition, block.EndBasePosition, FileConflictTypes.Automatic);
            }

            conflicts.Conflicts.Add(conflict);
        }

        /// <summary>
        /// Add a new conflict in both contributors in the conflicts collection.
        /// </summary>
        /// <param name="srcBlocks">The src blocks.</param>
        /// <param name="dstBlocks">The dst blocks.</param>
        /// <param name="conflicts">The collection of conflicts.</param>
        static void AddConflictFromBoth(
            List<DifferencesBlock> srcBlocks, List<DifferencesBlock> dstBlocks,
            ConflictCollection conflicts)
        {
            // The conflict spans from the earliest start of either side's first block to the
            // latest end of either side's last block. Example: source blocks covering 3–7 and
            // destination blocks covering 5–12 give a conflict from 3 to 12.
            int blockToCompareInitialPosition = Math.Min(srcBlocks[0].InitialBasePosition,
                dstBlocks[0].InitialBasePosition);

            int blockToCompareEndPosition = Math.Max(
                srcBlocks[srcBlocks.Count - 1].EndBasePosition,
                dstBlocks[dstBlocks.Count - 1].EndBasePosition);

            FileConflict conflict;

            // Identical single-block changes on both sides merge without a decision. Every other
            // pairing is NotAutomatic and is counted.
            if (IsSameChange(srcBlocks, dstBlocks))
            {
                conflict = new FileConflict(new List<DifferencesBlock>(srcBlocks), new List<DifferencesBlock>(dstBlocks),
                    blockToCompareInitialPosition, blockToCompareEndPosition, FileConflictTypes.Automatic);
            }
            else
            {
                conflict = new FileConflict(new List<DifferencesBlock>(srcBlocks), new List<DifferencesBlock>(dstBlocks),
                    blockToCompareInitialPosition, blockToCompareEndPosition, FileConflictTypes.NotAutomatic);

                conflicts.NumNotAutomaticConflicts++;
            }

            conflicts.Conflicts.Add(conflict);
        }

        /// <summary>
        /// Counts as the same change only with exactly one block per side, an identical base range,
        /// and Differences that are equal by their Equals method. Any group with more than one
        /// block on a side counts as different.
        /// </summary>
        static bool IsSameChange(
            List<DifferencesBlock> srcBlocks, List<DifferencesBlock> dstBlocks)
        {
            if (srcBlocks.Count != 1 || dstBlocks.Count != 1)
                return false;

            DifferencesBlock srcDifferencesBlock = srcBlocks[0];
            DifferencesBlock dstDifferencesBlock = dstBlocks[0];

            if (srcDifferencesBlock.InitialBasePosition != dstDifferencesBlock.InitialBasePosition)
                return false;

            if (srcDifferencesBlock.EndBasePosition != dstDifferencesBlock.EndBasePosition)
                return false;

            if (!srcDifferencesBlock.Differences.Equals(dstDifferencesBlock.Differences))
                return false;

            return true;
        }

        /// <summary>
        /// Add an automatic conflict to the conflicts from two blocks.
        /// </summary>
        /// <param name="srcBlock">The src block.</param>
        /// <param name="dstBlock">The dst block.</param>
        /// <param name="initialPosition">The initial position.</param>
        /// <param name="endPosition">The end position.</param>
        /// <param name="conflicts">The conflicts collection.</param>
        static void AddAutomaticConflict(DifferencesBlock srcBlock, DifferencesBlock dstBlock,
            int initialPosition, int endPosition, ref ConflictCollection conflicts)
        {
            // Unlike AddConflictFromOne, this wraps single blocks and takes the range from the
            // caller.
            FileConflict conflict = new FileConflict(srcBlock, dstBlock,
                initialPosition, endPosition, FileConflictTypes.Automatic);

            conflicts.Conflicts.Add(conflict);
        }

        /// <summary>
        /// Walks the list and replaces each NotAutomatic conflict that ObtainConflictResolution can
        /// split with the returned pieces. Conflicts it cannot split stay as they are, and entries
        /// of any other type are skipped.
        /// </summary>
        static void ResolveConflicts(ref ConflictCollection conflicts)
        {
            FileConflict conflict;
            ArrayList resolvedConflicts;

            for (int conflictsIndex = 0; conflictsIndex < conflicts.Conflicts.Count; conflictsIndex++)
            {
                conflict = conflicts.Conflicts[conflictsIndex] as FileConflict;

                if (!FileConflictTypes.NotAutomatic.Equals(conflict.Type))
                {
                    continue;
                }

                resolvedConflicts = ObtainConflictResolution(conflict);

                if (resolvedConflicts != null)
                {
                    conflicts.Conflicts.RemoveAt(conflictsIndex);
                    conflicts.Conflicts.InsertRange(conflictsIndex, resolvedConflicts);
                    conflicts.NumNotAutomaticConflicts--;
                    // Skips the inserted pieces so they are not revisited. Example: a conflict at
                    // index 2 split into three pieces fills indices 2 to 4; the index becomes 4
                    // here, and the loop increment moves it to 5.
                    conflictsIndex += (resolvedConflicts.Count - 1);
                }
            }
        }

        /// <summary>
        /// Splits a NotAutomatic conflict by walking the diffs of both sides in base-position
        /// order. Where one side's diff comes first, that side's diffs up to just before the other
        /// side's position become a one-sided automatic piece. Where both start at the same
        /// position, the overlapping stretch must be resolvable as one Resolved piece. Returns
        /// null, leaving the conflict untouched, if a shared stretch cannot be combined or if both
        /// sides would need one-sided pieces.
        /// </summary>
        static ArrayList ObtainConflictResolution(FileConflict conflict)
        {
            ArrayList conflictResolution = new ArrayList();

            int srcBlockIndex = 0;
            int dstBlockIndex = 0;
            // -1 marks that the current block on that side is not loaded yet or was just finished;
            // loading a block sets the index to its first diff.
            int srcDifferenceIndex = -1;
            int dstDifferenceIndex = -1;

            DifferencesBlock srcBlock = null;
            DifferencesBlock dstBlock = null;
            FileConflict resolution = null;

            // Once one side has produced a one-sided piece, the other side may not produce one; a
            // conflict that needs both is reported as unresolvable.
            bool isSourceContributor = false;
            bool isDestinationContributor = false;


            // Runs while both sides have blocks left; the loops below handle the leftovers.
            while (srcBlockIndex < conflict.SrcDifferencesBlocks.Count &&
                dstBlockIndex < conflict.DstDifferencesBlocks.Count)
            {
                if (srcDifferenceIndex == -1)
                {
                    srcBlock = conflict.SrcDifferencesBlocks[srcBlockIndex];
                    srcDifferenceIndex = 0;
                }
                if (dstDifferenceIndex == -1)
                {
                    dstBlock = conflict.DstDifferencesBlocks[dstBlockIndex];
                    dstDifferenceIndex = 0;
                }

                ItemDiff srcDiff = srcBlock.Differences[srcDifferenceIndex];
                ItemDiff dstDiff = dstBlock.Differences[dstDifferenceIndex];

                if (srcDiff.BasePosition < dstDiff.BasePosition)
                {
                    if (isDestinationContributor)
                        return null;

                    // Example: source diffs at base 3 and 4 and a destination diff at base 6
                    // collect the source diffs with base up to 5 into one source-only piece. The
                    // destination diff is left for the next pass.
                    resolution = ObtainConflictResolution(
                        dstDiff.BasePosition - 1, ref srcDifferenceIndex, srcBlock, true);
                    isSourceContributor = true;
                }
                else if (srcDiff.BasePosition > dstDiff.BasePosition)
                {
                    if (isSourceContributor)
                        return null;

                    resolution = ObtainConflictResolution(
                        srcDiff.BasePosition - 1, ref dstDifferenceIndex, dstBlock, false);
                    isDestinationContributor = true;
                }
                else // Same base position
                {
                    // The shared stretch is resolved up to the nearer of the two blocks' ends. A
                    // null result means it cannot be combined, so the whole conflict stays
                    // unresolved.
                    resolution = ObtainConflictResolution(
                        ref srcDifferenceIndex, ref dstDifferenceIndex, srcBlock, dstBlock);
                    if (resolution == null)
                        return null;
                }

                conflictResolution.Add(resolution);

                // A block whose diffs were all consumed moves its side on to the next block;
                // otherwise the same block continues from the updated index.
                if (srcDifferenceIndex >= srcBlock.Differences.Count)
                {
                    srcDifferenceIndex = -1;
                    srcBlockIndex++;
                }
                if (dstDifferenceIndex >= dstBlock.Differences.Count)
                {
                    dstDifferenceIndex = -1;
                    dstBlockIndex++;
                }
            }

            // Leftover blocks of one side after the other is exhausted become automatic pieces,
            // each up to its block's end. Every remaining block of that side is consumed here.
            while (srcBlockIndex < conflict.SrcDifferencesBlocks.Count)
            {
                // Leftovers follow the same one-side rule: if the destination has already produced
                // a one-sided piece, source leftovers make the split fail.
                if (isDestinationContributor)
                    return null;
                if (srcDifferenceIndex == -1)
                {
                    srcBlock = conflict.SrcDifferencesBlocks[srcBlockIndex];
                    srcDifferenceIndex = 0;
                }
                // A partly consumed block continues from its current index, and everything through
                // the block's end is taken.
                resolution = ObtainConflictResolution(srcBlock.EndBasePosition, ref srcDifferenceIndex, srcBlock, true);
                conflictResolution.Add(resolution);
                srcDifferenceIndex = -1;
                srcBlockIndex++;
            }

            while (dstBlockIndex < conflict.DstDifferencesBlocks.Count)
            {
                if (isSourceContributor)
                    return null;
                if (dstDifferenceIndex == -1)
                {
                    dstBlock = conflict.DstDifferencesBlocks[dstBlockIndex];
                    dstDifferenceIndex = 0;
                }
                resolution = ObtainConflictResolution(
                    dstBlock.EndBasePosition, ref dstDifferenceIndex, dstBlock, false);
                conflictResolution.Add(resolution);
                dstDifferenceIndex = -1;
                dstBlockIndex++;
            }

            return conflictResolution;
        }

        /// <summary>
        /// Obtains the conflict resolution from a differences block that starts after the src and dst blocks.
        /// This whouldn't be a merge conflict. It is going to be an automatic conflict from only one contributor.
        /// </summary>
        /// <param name="endBasePosition">The end base position.</param>
        /// <param name="differenceIndex">Index of the difference.</param>
        /// <param name="block">The block.</param>
        /// <param name="isSourceContributor">Indicates if the contributor is the src contributor.</param>
        /// <returns></returns>
        static FileConflict ObtainConflictResolution(int endBasePosition, ref int differenceIndex,
            DifferencesBlock block, bool isSourceContributor)
        {
            // Takes diffs from differenceIndex through endBasePosition and advances
            // differenceIndex past them. The piece's base range runs from the first taken diff's
            // position to endBasePosition itself, not to the position of the last diff taken.
            DifferencesBlock resolution = new DifferencesBlock();
            int endComparePosition;
            int intialBaseposition;
            int intialComparePosition;

            resolution.Differences = ObtainDifferences(block.Differences,
                endBasePosition, out intialBaseposition, ref differenceIndex,
                out intialComparePosition, out endComparePosition);

            resolution.EndBasePosition = endBasePosition;
            resolution.EndComparePosition = endComparePosition;
            resolution.InitialBasePosition = intialBaseposition;
            resolution.InitialComparePosition = intialComparePosition;

            FileConflict resolutionConflict;
            if (isSourceContributor)
            {
                resolutionConflict = new FileConflict(resolution, null,
                    resolution.InitialBasePosition, resolution.EndBasePosition,
                    FileConflictTypes.Automatic);
            }
            else
            {
                resolutionConflict = new FileConflict(null, resolution,
                    resolution.InitialBasePosition, resolution.EndBasePosition,
                    FileConflictTypes.Automatic);
            }

            return resolutionConflict;
        }

        /// <summary>
        /// Obtains the Merge Conflict Resolution when the two differences blocks starts in the same base position.
        /// </summary>
        /// <param name="srcDifferenceIndex">Index of the src difference.</param>
        /// <param name="dstDifferenceIndex">Index of the dst difference.</param>
        /// <param name="srcDifferencesBlock">The src differences block.</param>
        /// <param name="dstDifferencesBlock">The dst differences block.</param>
        /// <returns></returns>
        static FileConflict ObtainConflictResolution(
            ref int srcDifferenceIndex, ref int dstDifferenceIndex,
            DifferencesBlock srcDifferencesBlock, DifferencesBlock dstDifferencesBlock)
        {
            // Both current diffs sit at the same base position on entry. Two resolution blocks are
            // filled together: changes common to both sides are recorded once in the source block,
            // and lines only one side adds go into that side's block. For each recorded diff,
            // origins notes which side supplied it. The stretch ends at the nearer block end, and
            // any mismatch returns null.
            ItemDiff srcDiff = srcDifferencesBlock.Differences[srcDifferenceIndex];
            ItemDiff dstDiff = dstDifferencesBlock.Differences[dstDifferenceIndex];

            DifferencesBlock srcConflictResolution = new DifferencesBlock();
            DifferencesBlock dstConflictResolution = new DifferencesBlock();

            List<LineOriginTypes> origins = new List<LineOriginTypes>();

            int initialComparePosition;
            int endComparePosition;
            DiffCollection addedDifferences;

            srcConflictResolution.InitialBasePosition =
                dstConflictResolution.InitialBasePosition =
                    srcDiff.BasePosition;

            // Example: a source block ending at 20 and a destination block ending at 17 stop the
            // shared stretch at 17, leaving the source diffs beyond it for later pieces.
            srcConflictResolution.EndBasePosition = dstConflictResolution.EndBasePosition =
                Math.Min(
                    srcDifferencesBlock.EndBasePosition, dstDifferencesBlock.EndBasePosition);

            do
            {
                // Same type at the same base: both sides removed the same line, replaced it, or
                // added lines at the same place.
                if (srcDiff.DiffType.Equals(dstDiff.DiffType) &&
                    srcDiff.BasePosition == dstDiff.BasePosition)
                {
                    switch (srcDiff.DiffType)
                    {
                        case DifferenceType.Added:

                            if (!ObtainAddCombinedDifferences(
                                srcDifferencesBlock.Differences, dstDifferencesBlock.Differences,
                                ref srcDifferenceIndex, ref dstDifferenceIndex,
                                ref srcConflictResolution, ref dstConflictResolution, ref origins))
                            {
                                return null;
                            }
                            break;
                        // Both sides removed this base line, so one removal is kept, taken from
                        // the source.
                        case DifferenceType.Removed:
                            {
                                srcConflictResolution.Differences.Add(srcDiff);
                                origins.Add(LineOriginTypes.FromSource);

                                srcDifferenceIndex++;
                                dstDifferenceIndex++;
                                break;
                            }
                        case DifferenceType.Replaced:
                            {
                                // Replacements combine only when both new contents are equal by
                                // Equals. The compare positions of both resolution blocks are then
                                // extended to cover the line.
                                if (!srcDiff.NewData.Equals(dstDiff.NewData))
                                {
                                    return null;
                                }
                                srcConflictResolution.Differences.Add(srcDiff);
                                origins.Add(LineOriginTypes.FromSource);

                                srcDifferenceIndex++;
                                dstDifferenceIndex++;

                                UpdateBlockComparePositions(
                                    srcDiff.ComparePosition, srcDiff.ComparePosition,
                                    ref srcConflictResolution);

                                UpdateBlockComparePositions(
                                    dstDiff.ComparePosition, dstDiff.ComparePosition,
                                    ref dstConflictResolution);
                                break;
                            }
                    }
                }
                else if (DifferenceType.Added.Equals(srcDiff.DiffType) &&
                    srcDiff.BasePosition + 1 == dstDiff.BasePosition)
                {
                    // Source adds lines at the position just before the destination's next change.
                    // Those added lines go into the source block alone, and the destination diff
                    // is revisited on the next pass.
                    addedDifferences = ObtainAddDifferences(
                        srcDifferencesBlock.Differences, ref srcDifferenceIndex,
                        out initialComparePosition, out endComparePosition);
                    UpdateBlockComparePositions(
                        initialComparePosition, endComparePosition, ref srcConflictResolution);
                    srcConflictResolution.Differences.AddRange(addedDifferences);
                    AddedLinesOrigins(LineOriginTypes.FromSource, addedDifferences.Count, ref origins);
                }
                else if (DifferenceType.Added.Equals(dstDiff.DiffType) &&
                    dstDiff.BasePosition + 1 == srcDiff.BasePosition)
                {
                    // Mirror case: destination lines added just before the source's next change go
                    // into the destination block alone.
                    addedDifferences = ObtainAddDifferences(
                        dstDifferencesBlock.Differences, ref dstDifferenceIndex,
                        out initialComparePosition, out endComparePosition);
                    UpdateBlockComparePositions(
                        initialComparePosition, endComparePosition, ref dstConflictResolution);
                    dstConflictResolution.Differences.AddRange(addedDifferences);
                    AddedLinesOrigins(LineOriginTypes.FromDestination, addedDifferences.Count, ref origins);
                }
                else
                {
                    // Any other arrangement, such as different change types on the same base line,
                    // cannot be combined.
                    return null;
                }

                // The stretch ends when either side runs out of diffs, or once a next diff lies
                // past EndBasePosition.
                if (srcDifferenceIndex == srcDifferencesBlock.Differences.Count)
                    break;

                srcDiff = srcDifferencesBlock.Differences[srcDifferenceIndex];

                if (dstDifferenceIndex == dstDifferencesBlock.Differences.Count)
                    break;

                dstDiff = dstDifferencesBlock.Differences[dstDifferenceIndex];
            } while (srcDiff.BasePosition <= srcConflictResolution.EndBasePosition &&
                dstDiff.BasePosition <= srcConflictResolution.EndBasePosition);

            if ((srcDiff.BasePosition == srcConflictResolution.EndBasePosition) &&
                (DifferenceType.Added.Equals(srcDiff.DiffType)) &&
                (srcDifferenceIndex < srcDifferencesBlock.Differences.Count))
            {
                // Source lines added exactly at the stretch end are kept only when the destination
                // block also ends there. Otherwise the destination block continues past this
                // point, and the split fails.
                if (dstDifferencesBlock.EndBasePosition == srcConflictResolution.EndBasePosition)
                {
                    addedDifferences = ObtainAddDifferences(
                        srcDifferencesBlock.Differences, ref srcDifferenceIndex,
                        out initialComparePosition, out endComparePosition);
                    UpdateBlockComparePositions(
                        initialComparePosition, endComparePosition, ref srcConflictResolution);
                    srcConflictResolution.Differences.AddRange(addedDifferences);
                    AddedLinesOrigins(LineOriginTypes.FromSource, addedDifferences.Count, ref origins);
                }
                else
                {
                    return null;
                }
            }

            if ((dstDiff.BasePosition == dstConflictResolution.EndBasePosition) &&
                DifferenceType.Added.Equals(dstDiff.DiffType) &&
                (dstDifferenceIndex < dstDifferencesBlock.Differences.Count))
            {
                // Mirror check: destination lines added at the stretch end are kept only when the
                // source block also ends there.
                if (srcDifferencesBlock.EndBasePosition == dstConflictResolution.EndBasePosition)
                {
                    addedDifferences = ObtainAddDifferences(
                        dstDifferencesBlock.Differences, ref dstDifferenceIndex,
                        out initialComparePosition, out endComparePosition);
                    UpdateBlockComparePositions(
                        initialComparePosition, endComparePosition, ref dstConflictResolution);
                    dstConflictResolution.Differences.AddRange(addedDifferences);
                    AddedLinesOrigins(LineOriginTypes.FromDestination, addedDifferences.Count, ref origins);
                }
                else
                {
                    return null;
                }
            }

            // The Resolved conflict spans from the shared start to the nearer block end and
            // carries one origin per recorded diff.
            return new FileConflict(
                srcConflictResolution, dstConflictResolution,
                srcConflictResolution.InitialBasePosition,
                srcConflictResolution.EndBasePosition, origins, FileConflictTypes.Resolved);
        }

        /// <summary>
        /// Obtains the differences from a Differences Block that ends in the base position. No starting position is given,
        /// only an ending position that is resolved when the difference is Added. The differenceIndex is an output parameter
        /// that indicates the index in the block to the next differences that will be processed in a bast position after the ending
        /// position.The initialBasePosition is an output parameter that indicates the starting base position of this group.
        /// </summary>
        /// <param name="differences">The differences of the formar differences block.</param>
        /// <param name="endBasePosition">The ending position of the current differences group.</param>
        /// <param name="initialBasePosition">The starting position of the current differences group.</param>
        /// <param name="differenceIndex">The index of the next differences to process.</param>
        /// <param name="initialComparePosition">The starting compare position of the current differences group.</param>
        /// <param name="endComparePosition">The ending compare position of the current differences group.</param>
        /// <returns></returns>
        static DiffCollection ObtainDifferences(
            DiffCollection differences, int endBasePosition,
            out int initialBasePosition, ref int differenceIndex,
            out int initialComparePosition, out int endComparePosition)
        {
            // Collects diffs from differenceIndex while their base position is at most
            // endBasePosition, leaving differenceIndex at the first diff past it or at the end.
            // The first compare position other than -1 becomes the start, and the last later one
            // other than -1 becomes the end; with only one, both are equal. Example: compare
            // positions -1, 8, -1, 9 give 8 and 9. If the first diff already lies past
            // endBasePosition, nothing is taken and every output stays -1.
            initialComparePosition = -1;
            initialBasePosition = -1;
            endComparePosition = -1;
            DiffCollection resolution = new DiffCollection();

            ItemDiff diff = differences[differenceIndex];

            while (diff.BasePosition <= endBasePosition)
            {
                resolution.Add(diff);

                if (initialComparePosition == -1)
                {
                    initialComparePosition = diff.ComparePosition;

                    if (initialBasePosition == -1)
                    {
                        initialBasePosition = diff.BasePosition;
                    }
                }
                else if (diff.ComparePosition != -1)
                {
                    endComparePosition = diff.ComparePosition;
                }

                differenceIndex++;

                if (differenceIndex == differences.Count)
                    break;

                diff = differences[differenceIndex];
            }

            if (endComparePosition == -1)
            {
                endComparePosition = initialComparePosition;
            }

            return resolution;
        }

        /// <summary>
        /// Obtains the add differences in a Differences Block, using the differenceIndex as starting position.
        /// The method change the differenceIndex to the index in the block to the next differences that will be processed 
        /// after the added differences.The method provides the starting and ending compare position of this added differences.
        /// </summary>
        /// <param name="differences">The differences of the current differences block.</param>
        /// <param name="differenceIndex">Index of the difference, the starting position of this added differences group.</param>
        /// <param name="initialComparePosition">The starting compare position of this added differences group</param>
        /// <param name="endComparePosition">The ending compare position of this added differences group</param>
        /// <returns></returns>
        static DiffCollection ObtainAddDifferences(DiffCollection differences, ref int differenceIndex, out int initialComparePosition, out int endComparePosition)
        {
            // Takes the run of consecutive diffs that share the base position of the diff at
            // differenceIndex, whatever their type, so at least one diff is always taken.
            // differenceIndex is left on the next diff with another position, or at the end.
            // Compare positions follow the same rule as in ObtainDifferences.
            initialComparePosition = -1;
            endComparePosition = -1;
            DiffCollection resolution = new DiffCollection();
            ItemDiff diff = differences[differenceIndex];
            int intialBasePosition = diff.BasePosition;

            while (diff.BasePosition == intialBasePosition)
            {
                resolution.Add(diff);

                if (initialComparePosition == -1)
                {
                    initialComparePosition = diff.ComparePosition;
                }
                else if (diff.ComparePosition != -1)
                {
                    endComparePosition = diff.ComparePosition;
                }

                differenceIndex++;

                if (differenceIndex == differences.Count)
                    break;

                diff = differences[differenceIndex];
            }

            if (endComparePosition == -1)
                endComparePosition = initialComparePosition;

            return resolution;
        }

        /// <summary>
        /// A set of differences (added) are generated from a group of added differences. 
        /// </summary>
        /// <param name="differences">The added differences.</param>
        /// <returns></returns>
        static TextFile GenerateFileFromAddedDiffs(DiffCollection differences)
        {
            // Builds a TextFile from the new lines of the diffs so the two sides' added text can
            // be diffed. The comparison method and encoding come from the first line, and an empty
            // collection returns null.
            TextFile diffText = null;
            TextLine newLine;

            foreach (ItemDiff diff in differences)
            {
                newLine = diff.NewData as TextLine;

                // Every NewData must be a TextLine; any other type throws.
                if (newLine == null)
                    throw new Exception("Invalid diff content type");

                if (diffText == null)
                {
                    diffText = new TextFile(
                        newLine.GetComparisonMethod(),
                        newLine.GetEncoding()
                        );
                }

                diffText.AddLine(newLine);
            }

            return diffText;
        }

        /// <summary>
        /// Obtains the combined differences beginning in a common base block. Generates an added diff block combinig
        /// the srcDifferences and the dstDifferences in equal way. Only two combined solutions are valid:
        /// (1) a->b->c; (2) a->c->b
        /// </summary>
        /// <param name="srcDifferences">The differences of the source block.</param>
        /// <param name="dstDifferences">The differences of the destination block.</param>
        /// <param name="srcDifferenceIndex">The index of the difference that will be evaluated in the source block.</param>
        /// <param name="dstDifferenceIndex">The index of the difference that will be evaluated in the destination block.</param>
        /// <param name="srcBlock">The source conflict resolution block.</param>
        /// <param name="dstBlock">The destination conflict resolution block.</param>
        /// <param name="origins">The origins of the combined diffs.</param>
        /// <returns></returns>
        static bool ObtainAddCombinedDifferences(
            DiffCollection srcDifferences, DiffCollection dstDifferences,
            ref int srcDifferenceIndex, ref int dstDifferenceIndex,
            ref DifferencesBlock srcBlock, ref DifferencesBlock dstBlock,
            ref List<LineOriginTypes> origins)
        {
            // Both sides add lines at the same base position. Each side's added run is taken
            // whole, turned into a TextFile, and diffed with FileDiff.ObtainSolution, with the
            // source as base. Lines outside any reported change are common and recorded once from
            // the source. Added entries are destination-only lines and Removed entries are
            // source-only lines, each recorded with its side. A Replaced entry means the two sides
            // put different lines in the same spot, so the combination fails.
            int initialComparePosition;
            int endComparePosition;

            DiffCollection srcAddedDifferences = ObtainAddDifferences(
                srcDifferences, ref srcDifferenceIndex, out initialComparePosition, out endComparePosition);

            UpdateBlockComparePositions(initialComparePosition, endComparePosition, ref srcBlock);

            TextFile srcFile = GenerateFileFromAddedDiffs(srcAddedDifferences);

            DiffCollection dstAddedDifferences = ObtainAddDifferences(
                dstDifferences, ref dstDifferenceIndex, out initialComparePosition, out endComparePosition);

            UpdateBlockComparePositions(initialComparePosition, endComparePosition, ref dstBlock);

            TextFile dstFile = GenerateFileFromAddedDiffs(dstAddedDifferences);

            DiffCollection solutionChanges = FileDiff.ObtainSolution(srcFile, dstFile);

            int srcFileIndex = 0;
            int dstFileIndex = 0;

            foreach (ItemDiff diff in solutionChanges)
            {
                // Lines before the change are common and are copied first, advancing both indices.
                // An Added entry's BasePosition counts the lines before the insertion, while other
                // entries point at their own line, hence one less. Example: if the source adds a,
                // b, c, the destination adds a, c, and the diff reports b as Removed at 2, then a
                // is copied, b is taken from the source, and c follows after the loop.
                int insertUntil = diff.DiffType.Equals(DifferenceType.Added) ?
                    diff.BasePosition : diff.BasePosition - 1;

                while (srcFileIndex < insertUntil)
                {
                    srcBlock.Differences.Add(srcAddedDifferences[srcFileIndex]);
                    origins.Add(LineOriginTypes.FromSource);
                    srcFileIndex++;
                    dstFileIndex++;
                }

                switch (diff.DiffType)
                {
                    case DifferenceType.Replaced:
                        return false;
                    case DifferenceType.Added:
                        dstBlock.Differences.Add(dstAddedDifferences[dstFileIndex]);
                        dstFileIndex++;
                        origins.Add(LineOriginTypes.FromDestination);
                        break;
                    case DifferenceType.Removed:
                        srcBlock.Differences.Add(srcAddedDifferences[srcFileIndex]);
                        srcFileIndex++;
                        origins.Add(LineOriginTypes.FromSource);
                        break;
                }
            }

            while (srcFileIndex < srcAddedDifferences.Count)
            {
                srcBlock.Differences.Add(srcAddedDifferences[srcFileIndex]);
                origins.Add(LineOriginTypes.FromSource);
                srcFileIndex++;
                dstFileIndex++;
            }

            // Every destination line must have been matched, either as common or as Added;
            // otherwise the combination is rejected.
            if (dstFileIndex != dstAddedDifferences.Count)
                return false;

            return true;
        }

        /// <summary>
        /// Sets the block's start compare position only while it is still -1, so the first call
        /// sets it, and moves the end only forward.
        /// </summary>
        static void UpdateBlockComparePositions(
            int intialComparePosition, int endComparePosition, ref DifferencesBlock block)
        {
            if (block.InitialComparePosition == -1)
            {
                block.InitialComparePosition = intialComparePosition;
            }

            if (endComparePosition > block.EndComparePosition)
            {
                block.EndComparePosition = endComparePosition;
            }
        }

        /// <summary>
        /// Appends one origin entry per added line so that origins stays in step with the diffs
        /// recorded.
        /// </summary>
        static void AddedLinesOrigins(
            LineOriginTypes origin, int numberOfLines, ref List<LineOriginTypes> LinesOrigins)
        {
            for (int iLine = 0; iLine < numberOfLines; iLine++)
                LinesOrigins.Add(origin);
        }

        /// <summary>
        /// Looks for where the text of one side of conflict currentConflict reappears among the
        /// other conflicts. The search runs only when that side holds exactly one block, and only
        /// if the base text block of that block has at least minNumLines lines. Otherwise, or when
        /// there are fewer than two conflicts, the result is null.
        /// </summary>
        public static DifferenceRange FoundMoveText(
            bool bSourceMoved, 
            int currentConflict, 
            ConflictCollection conflicts,
            ComparisonMethodTypes comparisonMethod,
            double perUnitOfChanges,
            int minNumLines)
        {
            if (conflicts.Conflicts == null || conflicts.Conflicts.Count <= 1)
                return null;

            IList textBlockToFind = GetTextBlockToFind(
                bSourceMoved, currentConflict, conflicts);

            // Null when currentConflict is out of range or the conflict has no block list on the
            // chosen side.
            if (textBlockToFind == null)
                return null;

            // A side holding several blocks is not searched.
            if (textBlockToFind.Count > 1)
                return null;

            DifferencesBlock targetDiffBlock =
                textBlockToFind[0] as DifferencesBlock;

            TextBlockGroup targetTextBlockGroup =
                new TextBlockGroup(targetDiffBlock, comparisonMethod);

            if (targetTextBlockGroup.BaseTextBlock.NumLines < minNumLines)
                return null;

            return SearchMove(
                bSourceMoved, 
                currentConflict, 
                conflicts, 
                targetTextBlockGroup.BaseTextBlock, 
                comparisonMethod, 
                perUnitOfChanges, 
                minNumLines);
        }

        static DifferenceRange SearchMove(
            bool bSourceMoved,
            int currentConflict,
            ConflictCollection conflicts,
            TextBlock targetBlock,
            ComparisonMethodTypes comparisonMethod,
            double perUnitOfChanges,
            int minNumLines)
        {
            // The allowed number of changes is the target's element count scaled by
            // perUnitOfChanges and truncated; for example, 40 elements at 0.25 allow 10. The same
            // counter is passed by reference to every GetMoveCandidate call.
            int changesRemaining = (int)(targetBlock.NumElements * perUnitOfChanges);

            DifferenceRange auxCandidate = null;

            int conflictIndex = 0;
            foreach (FileConflict conflict in conflicts.Conflicts)
            {
                // Skips the conflict being searched from. conflictIndex counts every conflict, so
                // positions match currentConflict.
                if (conflictIndex++ == currentConflict)
                    continue;

                List<DifferencesBlock> diffBlocks;
                if (bSourceMoved)
                {
                    diffBlocks = conflict.SrcDifferencesBlocks;
                }
                else
                {
                    diffBlocks = conflict.DstDifferencesBlocks;
                }

                if (diffBlocks == null || diffBlocks.Count == 0)
                {
                    continue;
                }

                foreach (DifferencesBlock diffBlock in diffBlocks)
                {
                    TextBlockGroup diffTextBlockGroup =
                        new TextBlockGroup(diffBlock, comparisonMethod);

                    // Blocks whose compare text is shorter than minNumLines are not candidates.
                    if (diffTextBlockGroup.CompareTextBlock.NumLines < minNumLines)
                    {
                        continue;
                    }

                    DifferenceRange newMoveCandidate =
                        FileDiff.GetMoveCandidate(
                            targetBlock,
                            diffTextBlockGroup.CompareTextBlock,
                            minNumLines,
                            ref changesRemaining);

                    if (newMoveCandidate == null)
                        continue;

                    // A candidate found with the counter at zero is returned at once. Otherwise
                    // the latest candidate is kept and returned after all conflicts are searched.
                    if (changesRemaining == 0)
                        return newMoveCandidate;

                    auxCandidate = newMoveCandidate;
                }
            }

            return auxCandidate;
        }

        /// <summary>
        /// Linear scan to the conflict at position currentConflict. It returns that conflict's
        /// block list on the chosen side, which may be null.
        /// </summary>
        static IList GetTextBlockToFind(
            bool bSourceMoved,
            int currentConflict,
            ConflictCollection conflicts)
        {
            int conflictIndex = 0;
            foreach (FileConflict conflict in conflicts.Conflicts)
            {
                if (conflictIndex++ != currentConflict)
                    continue;

                if (bSourceMoved)
                {
                    return conflict.SrcDifferencesBlocks;
                }

                return conflict.DstDifferencesBlocks;
            }

            return null;
        }
    }
}
