/*
 * Checks a finished conflict list and throws an Exception with a descriptive message at the first
 * broken rule. A conflict may not start before the previous one ends, a conflict other than
 * NotAutomatic may not hold more than one block on a side, and a block may not appear in two
 * conflicts on the same side. Each block used is also passed to FileDiffAssert.CheckBlock.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.CM.Client.Differences.Merge
{
    internal class FileMergeAssert
    {
        /// <summary>
        /// Only static members are used; the private constructor stops instances from being
        /// created.
        /// </summary>
        private FileMergeAssert()
        {
        }

        /// <summary>
        /// Checks the validity of the merge operation.
        /// </summary>
        /// <param name="conflicts">The conflicts collection.</param>
        internal static void CheckConflicts(ConflictCollection conflicts)
        {
            // A null list has nothing to check.
            if (conflicts.Conflicts == null)
                return;

            FileConflict conflict;

            int conflictIndex = 1;

            // A single conflict has no neighbour to be ordered against, so only its block counts
            // are checked.
            if (conflicts.Conflicts.Count < 2)
            {
                if (conflicts.Conflicts.Count == 1)
                {
                    conflict = conflicts.Conflicts[0] as FileConflict;
                    CheckConflict(conflict, 0);
                }
                return;
            }

            FileConflict previousConflict = conflicts.Conflicts[0] as FileConflict;

            // Maps each block already seen to the index of the conflict that used it, one map per
            // side, so a duplicate can be reported with both indices.
            Dictionary<DifferencesBlock, int> usedSrcBlocks = new Dictionary<DifferencesBlock, int>();
            Dictionary<DifferencesBlock, int> usedDstBlocks = new Dictionary<DifferencesBlock, int>();

            CheckUsedBlocks(previousConflict, conflictIndex, usedSrcBlocks, usedDstBlocks);

            while (conflictIndex < conflicts.Conflicts.Count)
            {
                conflict = conflicts.Conflicts[conflictIndex] as FileConflict;

                // Touching conflicts are allowed, since a conflict may start exactly where the
                // previous one ends. Example: previous 3–10 and next 10–14 pass, while a next
                // conflict starting at 9 throws.
                if (previousConflict.EndPosition > conflict.InitialPosition)
                {
                    string msg = string.Format(
                        "Unordered conflict in position {0}. " +
                        "The previous conflict is from {1} to {2} and this conflict is from {3} to {4}",
                        conflictIndex,
                        previousConflict.InitialPosition, previousConflict.EndPosition,
                        conflict.InitialPosition, conflict.EndPosition);
                    throw new Exception(msg);
                }

                CheckConflict(conflict, conflictIndex);
                CheckUsedBlocks(conflict, conflictIndex, usedSrcBlocks, usedDstBlocks);

                conflictIndex++;
                previousConflict = conflict;
            }
        }
        
        /// <summary>
        /// Check the blocks used in conflicts.
        /// You can not use one block in more than one conflict.
        /// </summary>
        /// <param name="conflict">The conflict</param>
        /// <param name="conflictIndex">The conflict index</param>
        /// <param name="usedSrcBlocks">The src block already used, with the conflict index.</param>
        /// <param name="usedDstBlocks">The dst block already used, with the conflict index.</param>
        internal static void CheckUsedBlocks(FileConflict conflict, int conflictIndex,
            Dictionary<DifferencesBlock, int> usedSrcBlocks,
            Dictionary<DifferencesBlock, int> usedDstBlocks)
        {
            // Dictionary lookups use DifferencesBlock's equality, and a block seen before on the
            // same side throws. Each newly seen block is also checked by
            // FileDiffAssert.CheckBlock, which is told whether the conflict is Resolved.
            if (conflict.SrcDifferencesBlocks != null)
            {
                foreach (DifferencesBlock block in conflict.SrcDifferencesBlocks)
                {
                    if (usedSrcBlocks.ContainsKey(block))
                    {
                        string msg =
                            "One differences block only can be in one conflict." +
                            "The source block from base position {0} to {1}, is in conflict {2} and {3}";

                        msg = string.Format(
                            msg, block.InitialBasePosition, block.EndBasePosition,
                            conflictIndex, usedSrcBlocks[block]);
                        throw new Exception(msg);
                    }

                    usedSrcBlocks.Add(block, conflictIndex);

                    FileDiffAssert.CheckBlock(block,
                        conflict.Type.Equals(FileConflictTypes.Resolved));
                }
            }

            if (conflict.DstDifferencesBlocks != null)
            {
                foreach (DifferencesBlock block in conflict.DstDifferencesBlocks)
                {
                    if (usedDstBlocks.ContainsKey(block))
                    {
                        string msg =
                            "One differences block only can be in one conflict." +
                            "The destination block from base position {0} to {1}, is in conflict {2} and {3}";

                        msg = string.Format(
                            msg, block.InitialBasePosition, block.EndBasePosition,
                            conflictIndex, usedDstBlocks[block]);
                        throw new Exception(msg);
                    }

                    usedDstBlocks.Add(block, conflictIndex);

                    FileDiffAssert.CheckBlock(block,
                        conflict.Type.Equals(FileConflictTypes.Resolved));
                }
            }
        }

        /// <summary>
        /// Check the validity of one conflict.
        /// Not automatic conflicts only can be one block by contributor.
        /// </summary>
        /// <param name="conflict">The conflict.</param>
        /// <param name="conflictIndex">Index of the conflict.</param>
        internal static void CheckConflict(FileConflict conflict, int conflictIndex)
        {
            // NotAutomatic conflicts are exempt, because grouping can gather several blocks per
            // side into them.
            if (conflict.Type.Equals(FileConflictTypes.NotAutomatic))
                return;

            if (conflict.SrcDifferencesBlocks != null && conflict.SrcDifferencesBlocks.Count > 1)
            {
                string msg = string.Format(
                    "Only the not automatic conflicts can be more than one block by contributor. " +
                    "The conflict {0} have {1} blocks in source contributor",
                    conflictIndex, conflict.SrcDifferencesBlocks.Count);
                throw new Exception(msg);
            }

            if (conflict.DstDifferencesBlocks != null && conflict.DstDifferencesBlocks.Count > 1)
            {
                string msg = string.Format(
                    "Only the not automatic conflicts can be more than one block by contributor. " +
                    "The conflict {0} have {1} blocks in destination contributor",
                    conflictIndex, conflict.DstDifferencesBlocks.Count);
                throw new Exception(msg);
            }
        }
    }
}
