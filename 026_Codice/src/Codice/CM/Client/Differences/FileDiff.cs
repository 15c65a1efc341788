/*
 * Computes line-level differences between two comparable sequences with a bidirectional
 * edit-distance search, then post-processes the results for display. GetNumDifferences grows a
 * forward tree and a reverse tree one level at a time until they meet, which yields the edit
 * count. ObtainSolution repeats that search with a DifferenceTree that keeps the path, extends it
 * to the end with a second tree, and hands both lists to ObtainDifferences. ObtainDifferences
 * folds the raw Added and Removed items into Replaced items, using the two group classes as
 * mutable state passed by ref. Text callers may then diff inside each replaced line,
 * GenerateDifferencesBlock groups results into blocks, and GetMoveInfo compares blocks with each
 * other to report moved text under a difference budget that shrinks as better matches appear.
 * Counts come back as a non-negative number, -1 when none is found within the budget, or -2 when
 * the budget is ruled out or the search is aborted.
 */
namespace Codice.CM.Client.Differences
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    public class FileDiff
    {
        /// <summary>
        /// Caps the levels each search tree may grow in GetNumDifferences. ObtainSolution also
        /// refuses inputs whose element counts differ by more than twice this value, 32000, before
        /// building any tree.
        /// </summary>
        const int MAX_ALLOWED_D = 16000;
        /// <summary>
        /// Passed to TextFile together with each path in the string overload of GetChangesPerUnit,
        /// one array per side.
        /// </summary>
        public static readonly byte[] CHANGES_PER_UNIT_BASE_MOCK_HASH = new byte[] { 1 };
        public static readonly byte[] CHANGES_PER_UNIT_MOCK_HASH = new byte[] { 2 };

        /// <summary>
        /// Loads both paths as TextFile objects with the given comparison method and encoding, then
        /// defers to the IDiffComparable overload. It returns -1 before constructing either
        /// TextFile when the ratio limit is zero or negative.
        /// </summary>
        public static double GetChangesPerUnit(
            string baseFile,
            string file,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding,
            double maxAllowedChangesPerUnit)
        {
            if (maxAllowedChangesPerUnit <= 0)
                return -1;

            TextFile baseFileTxt = new TextFile(
                baseFile, CHANGES_PER_UNIT_BASE_MOCK_HASH, comparisonMethod, encoding);

            TextFile fileTxt = new TextFile(
                file, CHANGES_PER_UNIT_MOCK_HASH, comparisonMethod, encoding);

            return GetChangesPerUnit(baseFileTxt, fileTxt, maxAllowedChangesPerUnit);
        }

        /// <summary>
        /// Returns the edit count divided by the base element count, or -1 when the count is not
        /// found within a budget derived from the ratio. The budget is the ratio times the base
        /// size, rounded up: 200 elements at 0.1 give maxD 20, and 7 differences then yield 0.035.
        /// </summary>
        public static double GetChangesPerUnit(
            IDiffComparable baseFile,
            IDiffComparable file,
            double maxAllowedChangesPerUnit)
        {
            // Null arguments throw with a localized message rather than returning a code.
            if (baseFile == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullBaseFile));
            }
            if (file == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullCompareFile));
            }

            if (maxAllowedChangesPerUnit <= 0)
                return -1;

            int maxD = (int)Math.Ceiling(
                baseFile.NumElements * maxAllowedChangesPerUnit);

            int numDifferences = GetNumDifferences(
               baseFile, file, maxD);

            // Both -1 (not found within the budget) and -2 (length gap too large or search
            // aborted) collapse to -1 here.
            if (numDifferences < 0) 
                return -1;

            // The zero case returns before dividing by NumElements.
            if (numDifferences == 0)
                return 0;

            return (double)numDifferences / (double)baseFile.NumElements;
        }

        /// <summary>
        /// Rejects null or empty paths on either side, then wraps both as GenericFile and runs the
        /// general comparison. The result is null when the two compare equal.
        /// </summary>
        public static DiffCollection CalculateGenericDifferences(
            string baseFile, string file)
        {
            if (baseFile == null || baseFile == string.Empty || file == null || file == string.Empty)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullFilePath));
            }

            GenericFile baseGf = new GenericFile(baseFile);
            GenericFile comparedGf = new GenericFile(file);

            return CalculateDifferences(baseGf, comparedGf);
        }

        /// <summary>
        /// Same path checks as the generic variant, but both sides are read as TextFile with the
        /// given comparison method and encoding.
        /// </summary>
        public static DiffCollection CalculateTextDifferences(
            string baseFile, string file, ComparisonMethodTypes ComparisonMethod, Encoding encoding)
        {
            if (baseFile == null || baseFile == string.Empty || file == null || file == string.Empty)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullFilePath));
            }

            TextFile baseTextFile = new TextFile(baseFile, ComparisonMethod, encoding);
            TextFile comparedTextFile = new TextFile(file, ComparisonMethod, encoding);

            return CalculateDifferences(baseTextFile, comparedTextFile);
        }

        /// <summary>
        /// Builds the compared side to match the base. If the base is a TextFile, the new file is
        /// read as text with the base's comparison method and the given encoding. Otherwise it is
        /// read as a GenericFile, and the encoding is not used.
        /// </summary>
        public static DiffCollection CalculateDifferences(
            GenericFile baseFile, string file, Encoding encoding)
        {
            if (baseFile == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullBaseFile));
            }
            if (file == null || file == string.Empty)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullFilePath));
            }

            IDiffComparable fileGf;

            if (baseFile is TextFile)
                fileGf = new TextFile(file, ((TextFile)baseFile).ComparisonMethod, encoding);
            else
                fileGf = new GenericFile(file);

            return CalculateDifferences(baseFile, fileGf);
        }

        /// <summary>
        /// Equal inputs give null rather than an empty collection. An empty side short-circuits to
        /// all-added or all-removed items, so the tree search only runs when both sides have
        /// elements.
        /// </summary>
        public static DiffCollection CalculateDifferences(
            IDiffComparable baseFile, IDiffComparable file)
        {
            if (baseFile == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullBaseFile));
            }
            if (file == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullCompareFile));
            }

            if (file.Equals(baseFile))
            {
                return null;
            }

            if (baseFile.NumElements == 0)
            {
                return AllAdded(file);
            }

            if (file.NumElements == 0)
            {
                return AllRemoved(baseFile);
            }

            return ObtainSolution(baseFile, file);
        }

        /// <summary>
        /// Uses the base file's own comparison method for the inside-line pass.
        /// </summary>
        public static DiffCollection CalculateTextDifferences(
            TextFile baseFile, TextFile file)
        {
            return CalculateTextDifferences(baseFile, file, baseFile.ComparisonMethod);
        }

        public static DiffCollection CalculateTextDifferences(
            IDiffComparable baseFile,
            IDiffComparable file,
            ComparisonMethodTypes comparisonMethod)
        {
            return CalculateTextDifferences(baseFile, file, comparisonMethod, false);
        }

        /// <summary>
        /// Runs the line-level diff and then, for each Replaced item, a second diff over the two
        /// line contents. bByChars is handed to LineComparable and also decides whether word splits
        /// are cached back on the lines. Null from CalculateDifferences, meaning equal inputs, is
        /// passed straight through.
        /// </summary>
        public static DiffCollection CalculateTextDifferences(
            IDiffComparable baseFile,
            IDiffComparable file,
            ComparisonMethodTypes comparisonMethod,
            bool bByChars)
        {
            DiffCollection differences = CalculateDifferences(baseFile, file);

            if (differences == null)
                return null;

            foreach (ItemDiff diff in differences)
            {
                if (diff.DiffType == DifferenceType.Replaced)
                    CalculateDifferencesInsideLine(diff, comparisonMethod, bByChars);
            }

            return differences;
        }

        /// <summary>
        /// Leaves the item untouched unless both sides are present and both are IDiffLine. Only the
        /// pair's own content is compared, with the same ObtainSolution used for whole files.
        /// </summary>
        static void CalculateDifferencesInsideLine(ItemDiff diff,
            ComparisonMethodTypes comparisonMethod, bool bByChars)
        {
            if (diff.OldData == null || diff.NewData == null)
                return;

            IDiffLine oldLine = diff.OldData as IDiffLine;
            IDiffLine newLine = diff.NewData as IDiffLine;

            if (oldLine == null || newLine == null)
                return;

            LineComparable baseLine = new LineComparable(oldLine.Content, comparisonMethod, bByChars);
            LineComparable line = new LineComparable(newLine.Content, comparisonMethod, bByChars);

            // A line pair too different to diff keeps DifferencesInsideDiff unset instead of
            // failing the whole comparison.
            try
            {
                diff.DifferencesInsideDiff = ObtainSolution(baseLine, line);
            }
            catch (TooManyDifferencesException)
            {
                //Difference too big to be calculated
            }

            // In character mode nothing is cached. Otherwise the words each LineComparable
            // computed are stored on its line through CachePrecalculatedWords.
            if (bByChars)
                return;

            oldLine.CachePrecalculatedWords(baseLine);
            newLine.CachePrecalculatedWords(line);
        }

        static DiffCollection AllAdded(IDiffComparable file)
        {
            DiffCollection differences = new DiffCollection();
            for (int i = 0; i < file.NumElements; i++)
            {
                ItemDiff newDiff = new ItemDiff(0, i + 1, file.GetElement(i));
                differences.Add(newDiff);
            }
            return differences;
        }

        /// <summary>
        /// Every base element becomes a removal with its 1-based base position.
        /// </summary>
        static DiffCollection AllRemoved(IDiffComparable fileBase)
        {
            DiffCollection differences = new DiffCollection();
            for (int i = 0; i < fileBase.NumElements; i++)
            {
                ItemDiff newDiff = new ItemDiff(i + 1, fileBase.GetElement(i));
                differences.Add(newDiff);
            }
            return differences;
        }

        /// <summary>
        /// Builds the actual edit script in two legs. A full-budget GetNumDifferences with a
        /// DifferenceTree finds the edit count and the point where the forward and reverse searches
        /// met, and the forward tree's path up to that point gives the first list. If that point is
        /// short of either end, a second DifferenceTree started at the point grows until its
        /// solution sheet fills, giving the remaining list. ObtainDifferences then merges both
        /// lists. Running out of memory is reported as TooManyDifferencesException.
        /// </summary>
        internal static DiffCollection ObtainSolution(IDiffComparable fileBase,
            IDiffComparable file)
        {
            // Each unit of length gap costs at least one add or remove, so a gap over 32000 cannot
            // be covered by the capped levels of both trees together.
            if (Math.Abs(fileBase.NumElements - file.NumElements) > MAX_ALLOWED_D * 2)
            {
                //no enough memory or excesive CPU time
                throw new TooManyDifferencesException();
            }

            try
            {
                DiffTreeBase forwardTree;
                int maxD = GetNumDifferences(fileBase, file, -1,
                    false, out forwardTree);

                DifferenceTree differenceForwardTree = forwardTree as DifferenceTree;

                // -1 means the capped search ended without the trees meeting, so no script can be
                // built.
                if (maxD == -1 || differenceForwardTree == null)
                {
                    throw new Exception(DifferencesLocalization.GetString(
                        DifferencesLocalization.Name.DiffNotSolutionFound));
                }

                //As the first will be taken all indexes divided by two. If maxD = 3, 
                //So, each tree (Reverse and forward) can have two levels at this moment
                //(two tree levels equal to 4 and numDifferences
                maxD = (maxD + 1) / 2;

                DiffCollection diffLines = differenceForwardTree.ObtainDifferences();

                FileDiffAssert.CheckDifferences(diffLines);

                DiffCollection diffLinesEnd = null;

                // The forward solution stops at the meeting point. This test is true when that
                // point has not reached the last element of both sides, so the tail after it still
                // needs a path.
                if (differenceForwardTree.SolutionSheet.BaseIndex < fileBase.NumElements - 1 ||
                    differenceForwardTree.SolutionSheet.CompareIndex < file.NumElements - 1)
                {
                    // Built at the meeting point with the same direction flag as the initial
                    // forward tree. It is grown at most the per-tree level count computed above,
                    // e.g. 3 levels for 5 edits, and stops as soon as its solution sheet fills.
                    DifferenceTree reverseTree = new DifferenceTree(
                        differenceForwardTree.SolutionSheet.BaseIndex,
                        differenceForwardTree.SolutionSheet.CompareIndex,
                        true,
                        fileBase,
                        file);

                    // Dropping the reference lets the collector reclaim the forward tree while the
                    // second tree grows.
                    differenceForwardTree = null;

                    if (reverseTree.SolutionSheet.IsEmpty)
                    {
                        for (int i = 1; i <= maxD; i++)
                        {
                            reverseTree.AddLevel(i);
                            if (!reverseTree.SolutionSheet.IsEmpty)
                                //differences were reduced
                                break;
                        }
                    }

                    diffLinesEnd = reverseTree.ObtainDifferences();

                    reverseTree = null;

                    FileDiffAssert.CheckDifferences(diffLinesEnd);
                }
                else
                {
                    differenceForwardTree = null;
                }

                return ObtainDifferences(diffLines, diffLinesEnd);
            }
            catch (OutOfMemoryException ex)
            {
                throw new TooManyDifferencesException(ex);
            }
        }

        /// <summary>
        /// Budgeted count. It returns -2 at once when the element counts differ by more than maxD,
        /// since each unit of that gap needs one add or remove. It also returns -2 when the search
        /// is aborted as too large; otherwise it returns the count or -1.
        /// </summary>
        static int GetNumDifferences(
            IDiffComparable source, IDiffComparable target, int maxD)
        {
            if (maxD > -1 && Math.Abs(source.NumElements - target.NumElements) > maxD)
                return -2;

            try
            {
                DiffTreeBase forwardTree;
                return GetNumDifferences(source, target, maxD, true, out forwardTree);
            }
            catch (TooManyDifferencesException)
            {
                return -2;
            }
        }

        /// <summary>
        /// The forward tree starts before the first elements and the reverse tree at the last, and
        /// each AddLevel extends a tree by one edit. The parity of the reverse tree's
        /// DiagonalDisplacement decides which side can detect the meeting. Odd parity is checked
        /// after the forward step and reports 2d-1 edits; even parity is checked after the reverse
        /// step and reports 2d. For d = 3 that is 5 or 6.
        /// </summary>
        static int GetNumDifferences(IDiffComparable source, IDiffComparable target, int maxD,
            bool bOnlyNumDifferences, out DiffTreeBase forwardTree)
        {
            try
            {
                //How DifferenceTree needs lot of memory, first will be calculated the numDifferences
                //Will be a double isPair checking
                if (bOnlyNumDifferences)
                {
                    forwardTree = new DistanceTree(-1, -1, true, source, target);
                }
                else
                {
                    forwardTree = new DifferenceTree(-1, -1, true, source, target);
                }

                // A non-empty solution sheet before any level is added is reported as zero
                // differences.
                if (!forwardTree.SolutionSheet.IsEmpty)
                {
                    //Don't hace differences any
                    return 0;
                }

                DiffTreeBase reverseTree = new DistanceTree(
                    source.NumElements - 1, target.NumElements - 1, false,
                    source, target);

                // The budget is converted to levels per tree. Unlimited uses half the combined
                // size, e.g. 7 and 4 elements give 6 levels. A budget of 5 gives 3 levels, so with
                // even parity a count of up to 6 can still be returned. Either value is then
                // capped at MAX_ALLOWED_D.
                if (maxD == -1)
                {
                    maxD = (source.NumElements + target.NumElements + 1) / 2;
                }
                else
                {
                    maxD = (maxD + 1) / 2;
                }

                maxD = Math.Min(maxD, MAX_ALLOWED_D);

                bool isPair = reverseTree.DiagonalDisplacement % 2 == 0;

                for (int d = 1; d <= maxD; d++)
                {
                    forwardTree.AddLevel(d);

                    if (!isPair)
                    {
                        if (forwardTree.SearchCoincidence(reverseTree))
                        {
                            return d + (d - 1);
                        }
                    }

                    reverseTree.AddLevel(d);

                    if (isPair)
                    {
                        if (reverseTree.SearchCoincidence(forwardTree))
                        {
                            return 2 * d;
                        }
                    }
                }

                // When the level count was 15999 or more, running out of levels is thrown as
                // TooManyDifferencesException instead of returning -1. The 3-argument overload
                // turns that into -2, so callers can tell a budget miss from the size limit.
                if (maxD + 1 >= MAX_ALLOWED_D)
                    throw new TooManyDifferencesException();

                return -1;
            }
            catch (OutOfMemoryException ex)
            {
                throw new TooManyDifferencesException(ex);
            }
        }

        /// <summary>
        /// Folds the forward and tail lists, in order, into the final collection. Removals and
        /// additions are buffered in the two groups and flushed as they stop being contiguous, and
        /// overlapping groups are paired into Replaced items. Whatever is still buffered at the end
        /// is paired or flushed here, and the input total is handed to the consistency checks.
        /// </summary>
        static DiffCollection ObtainDifferences(
            DiffCollection intialDifferences, DiffCollection endDifferences)
        {
            DiffCollection differences = new DiffCollection();
            RemoveDifferencesGroup deletedLines = new RemoveDifferencesGroup();
            AddDifferencesGroup addedLines = new AddDifferencesGroup();

            ObtainDifferencesWithReplaceType(intialDifferences, ref deletedLines,
                ref addedLines, ref differences);

            if (endDifferences != null)
            {
                ObtainDifferencesWithReplaceType(endDifferences, ref deletedLines,
                    ref addedLines, ref differences);
            }

            if (deletedLines.DeletedLines.Count > 0 && addedLines.AddedLines.Count > 0)
            {
                CombinedAddedRemovedDifferences(ref deletedLines, ref addedLines, ref differences);
            }

            if (deletedLines.DeletedLines.Count > 0)
            {
                InsertRemovedUnused(ref deletedLines, ref differences);
            }

            if (addedLines.AddedLines.Count > 0)
            {
                InsertAddedUnused(ref addedLines, ref differences);
            }

            int numDifferences = intialDifferences.Count;

            if (endDifferences != null)
                numDifferences += endDifferences.Count;

            FileDiffAssert.CheckRemainAllDifferences(
                numDifferences,
                differences);
            FileDiffAssert.CheckDifferences(differences);

            return differences;
        }

        /// <summary>
        /// Routes each item by type; any type other than Removed is handled as an addition.
        /// </summary>
        static void ObtainDifferencesWithReplaceType(DiffCollection entryDifferences,
            ref RemoveDifferencesGroup deletedLines, ref AddDifferencesGroup addedLines,
            ref DiffCollection differences)
        {
            for (int i = 0; i < entryDifferences.Count; i++)
            {
                ItemDiff differenceItem = entryDifferences[i];

                if (differenceItem.DiffType.Equals(DifferenceType.Removed))
                {
                    CalculateFromRemoveDifference(differenceItem, ref deletedLines, ref addedLines,
                        ref differences);
                }
                else
                {
                    CalculateFromAddDifference(differenceItem, ref deletedLines, ref addedLines,
                        ref differences);
                }
            }
        }

        /// <summary>
        /// Extends the pending removal run when the item's base position follows the last one, e.g.
        /// 4, 5, 6 then 7. A gap such as 9 flushes the run first, pairing it with pending additions
        /// if any, and then starts a new run at 9.
        /// </summary>
        static void CalculateFromRemoveDifference(ItemDiff difference,
            ref RemoveDifferencesGroup deletedLines, ref AddDifferencesGroup addedLines,
            ref DiffCollection differences)
        {
            if (deletedLines.DeletedLines.Count == 0)
            {
                deletedLines = new RemoveDifferencesGroup(difference);
            }
            else if (deletedLines.LastDeletedLine + 1 == difference.BasePosition)
            {
                deletedLines.DeletedLines.Add(difference);
                deletedLines.LastDeletedLine++;
            }
            else
            {
                if (addedLines.AddedLines.Count > 0)
                {
                    CombinedAddedRemovedDifferences(ref deletedLines, ref addedLines, ref differences);
                }

                InsertRemovedUnused(ref deletedLines, ref differences);
                deletedLines = new RemoveDifferencesGroup(difference);
            }
        }

        /// <summary>
        /// Decides whether a new addition joins the pending additions. Additions at the same base
        /// position stay together, and with no removals pending the old run is simply flushed. When
        /// the pending run cannot pair with the removals, removals ending before it are flushed
        /// first, then the run itself. When the new addition falls inside the removal range, the
        /// run grows and moves its LastAddedLine. Otherwise the run is paired with the removals and
        /// a new run begins.
        /// </summary>
        static void CalculateFromAddDifference(ItemDiff difference,
            ref RemoveDifferencesGroup deletedLines, ref AddDifferencesGroup addedLines,
            ref DiffCollection differences)
        {
            if (addedLines.AddedLines.Count == 0)
            {
                addedLines = new AddDifferencesGroup(difference);
            }
            else if (addedLines.LastAddedLine == difference.BasePosition)
            {
                addedLines.AddedLines.Add(difference);
            }
            else if (deletedLines.DeletedLines.Count == 0)
            {
                InsertAddedUnused(ref addedLines, ref differences);
                addedLines = new AddDifferencesGroup(difference);
            }
            else if (!CanBeReplaced(deletedLines.FirstDeletedLine, deletedLines.LastDeletedLine, addedLines.LastAddedLine))
            {
                if (deletedLines.LastDeletedLine < addedLines.LastAddedLine)
                {
                    InsertRemovedUnused(ref deletedLines, ref differences);
                }

                InsertAddedUnused(ref addedLines, ref differences);
                addedLines = new AddDifferencesGroup(difference);
            }
            else if (CanBeReplaced(deletedLines.FirstDeletedLine, deletedLines.LastDeletedLine, difference.BasePosition))
            {
                addedLines.AddedLines.Add(difference);
                addedLines.LastAddedLine = difference.BasePosition;
            }
            else
            {
                CombinedAddedRemovedDifferences(ref deletedLines, ref addedLines, ref differences);
                addedLines = new AddDifferencesGroup(difference);
            }
        }

        /// <summary>
        /// Emits every buffered removal in order and resets the group to the empty state with -1
        /// bounds.
        /// </summary>
        static void InsertRemovedUnused(
            ref RemoveDifferencesGroup deletedLines,
            ref DiffCollection differences)
        {
            foreach (ItemDiff itemDeleted in deletedLines.DeletedLines)
            {
                differences.Add(itemDeleted);
            }

            deletedLines = new RemoveDifferencesGroup();
        }

        /// <summary>
        /// Emits every buffered addition in order and resets the group with LastAddedLine -1.
        /// </summary>
        static void InsertAddedUnused(
            ref AddDifferencesGroup addedLines,
            ref DiffCollection differences)
        {
            for (int i = 0; i < addedLines.AddedLines.Count; i++)
            {
                differences.Add(addedLines.AddedLines[i]);
            }

            addedLines = new AddDifferencesGroup();
        }

        /// <summary>
        /// Emits the removals from index firstIndexToRemove onward, the ones left after pairing.
        /// For example, 3 removals with 2 pairs emit only the third.
        /// </summary>
        static void InsertRemovedUnused(int firstIndexToRemove,
            ref RemoveDifferencesGroup deletedLines, ref DiffCollection differences)
        {
            for (int i = (deletedLines.DeletedLines.Count - firstIndexToRemove), z = 0;
                z < i; z++)
            {
                ItemDiff itemRemoved = deletedLines.DeletedLines[firstIndexToRemove++];
                differences.Add(itemRemoved);
            }

            deletedLines = new RemoveDifferencesGroup();
        }

        /// <summary>
        /// Emits the leftover additions from firstIndexToAdd onward and rewrites each BasePosition
        /// to the given line, so they sit at the last replaced line. Only the list is replaced, so
        /// LastAddedLine keeps its value.
        /// </summary>
        static void InsertAddedUnused(int firstIndexToAdd, int basePosition,
            ref AddDifferencesGroup addedLines, ref DiffCollection differences)
        {
            for (int i = (addedLines.AddedLines.Count - firstIndexToAdd), z = 0;
                z < i; z++)
            {
                ItemDiff itemDiff = addedLines.AddedLines[firstIndexToAdd++];
                itemDiff.BasePosition = basePosition;

                differences.Add(itemDiff);
            }

            addedLines.AddedLines = new DiffCollection();
        }

        /// <summary>
        /// Pairs pending additions with pending removals when the additions' last base position
        /// lies within the removal run or just before it. The shorter group sets how many Replaced
        /// items are made, and the rest of the longer one is emitted unpaired. For example,
        /// removals at 4 and 5 with 3 additions give Replaced items at 4 and 5 plus a plain
        /// addition moved to base 5. If they cannot pair, only one group is flushed: the additions
        /// when they lie before the removals, otherwise the removals.
        /// </summary>
        static void CombinedAddedRemovedDifferences(
            ref RemoveDifferencesGroup deletedLines, ref AddDifferencesGroup addedLines,
            ref DiffCollection differences)
        {
            //"Replaced type": It is obtained joining Add and Remove differences
            if (CanBeReplaced(
                deletedLines.FirstDeletedLine, deletedLines.LastDeletedLine,
                addedLines.LastAddedLine))
            {
                int numAddedLines = addedLines.AddedLines.Count;
                int numDeletedLines = deletedLines.DeletedLines.Count;

                if (numAddedLines <= numDeletedLines)
                {
                    CreateReplaceDifferences(
                        numAddedLines, deletedLines, addedLines, ref differences);

                    addedLines = new AddDifferencesGroup();

                    InsertRemovedUnused(
                        numAddedLines, ref deletedLines, ref differences);

                    addedLines = new AddDifferencesGroup();
                }
                else
                {
                    int basePosition = CreateReplaceDifferences(
                        numDeletedLines, deletedLines, addedLines, ref differences);

                    InsertAddedUnused(
                        numDeletedLines, basePosition, ref addedLines, ref differences);

                    deletedLines = new RemoveDifferencesGroup();
                }
            }
            else
            {
                if (addedLines.LastAddedLine < deletedLines.FirstDeletedLine - 1)
                {
                    InsertAddedUnused(ref addedLines, ref differences);
                }
                else
                {
                    InsertRemovedUnused(ref deletedLines, ref differences);
                }
            }
        }

        /// <summary>
        /// True when the addition's base position lies in the range first - 1 to last. With
        /// removals at 4 to 6, additions at base 3 through 6 qualify and 7 does not.
        /// </summary>
        static bool CanBeReplaced(int firstDeletedLine, int lastDeletedLine, int addedLine)
        {
            if (firstDeletedLine - 1 <= addedLine && addedLine <= lastDeletedLine)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns the first numReplaceDifferences additions into Replaced items in place, taking
        /// each paired removal's base position and old data. It returns the base position of the
        /// last removal used. Every caller reaches it with both groups non-empty, so the count is
        /// at least one and the returned item is set.
        /// </summary>
        static int CreateReplaceDifferences(int numReplaceDifferences,
            RemoveDifferencesGroup deletedLines, AddDifferencesGroup addedLines,
            ref DiffCollection differences)
        {
            ItemDiff itemDiffAdded;
            ItemDiff itemDiffRemoved = null;

            for (int i = 0; i < numReplaceDifferences; i++)
            {
                itemDiffAdded = addedLines.AddedLines[i];
                itemDiffRemoved = deletedLines.DeletedLines[i];

                itemDiffAdded.BasePosition = itemDiffRemoved.BasePosition;
                itemDiffAdded.OldData = itemDiffRemoved.OldData;
                itemDiffAdded.DiffType = DifferenceType.Replaced;
                differences.Add(itemDiffAdded);
            }

            return itemDiffRemoved.BasePosition;
        }

        /// <summary>
        /// Groups consecutive differences into blocks that record their first and last base and
        /// compare positions. The previous positions start at -2, below any position produced in
        /// this class, so the first item opens a block, and each block is closed when an item no
        /// longer fits. Removals at 4 and 5 followed by an addition at base 5 with compare 7 form
        /// one block: base 4 to 5, compare 7 to 7.
        /// </summary>
        public static List<DifferencesBlock> GenerateDifferencesBlock(DiffCollection differences)
        {
            if (differences == null)
            {
                return null;
            }

            int prevBaseLine = -2;
            int prevCompareLine = -2;

            List<DifferencesBlock> blocks = new List<DifferencesBlock>();
            DifferencesBlock bl = null;

            foreach(ItemDiff change in differences)
            {
                if (InSameBlock(change, prevBaseLine))
                {
                    prevBaseLine = change.BasePosition;

                    // A compare position of -1 is skipped, so a block opened by a removal takes
                    // its compare start from the first later item that has one.
                    if (change.ComparePosition != -1)
                    {
                        if (bl.InitialComparePosition == -1)
                        {
                            bl.InitialComparePosition = change.ComparePosition;
                        }

                        prevCompareLine = change.ComparePosition;
                    }

                    bl.Differences.Add(change);
                    continue;
                }

                if (bl != null)
                {
                    // EndComparePosition stays at the opening item's compare position when no
                    // later item had one, which can be -1.
                    bl.EndBasePosition = prevBaseLine;
                    bl.EndComparePosition = prevCompareLine;

                    blocks.Add(bl);
                }

                prevBaseLine = change.BasePosition;
                prevCompareLine = change.ComparePosition;

                bl = new DifferencesBlock();
                bl.InitialBasePosition = prevBaseLine;
                bl.InitialComparePosition = change.ComparePosition;
                bl.Differences.Add(change);
            }

            if (bl != null)
            {
                bl.EndBasePosition = prevBaseLine;
                bl.EndComparePosition = prevCompareLine;
                blocks.Add(bl);
            }

            FileDiffAssert.CheckBlocks(blocks);

            return blocks;
        }

        /// <summary>
        /// An item continues a block when it shares the previous base position, or when it is not
        /// an addition and sits on the next base line. An addition one line further starts a new
        /// block.
        /// </summary>
        static bool InSameBlock(ItemDiff change, int prevBaseLine)
        {
            if (change.BasePosition == prevBaseLine)
            {
                return true;
            }

            if (!change.DiffType.Equals(DifferenceType.Added)
                && change.BasePosition == prevBaseLine + 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for text that moved between blocks. Each block's base and compare text is grouped
        /// once, and blocks whose two sides are already within the change ratio of each other count
        /// as edits in place and are skipped. For the rest, the base text is searched among other
        /// blocks' compare text and the compare text among other blocks' base text. The shared
        /// moves list keeps at most one move per source and compare block pair, the one with the
        /// fewest differences.
        /// </summary>
        public static IList GetMoveInfo(IList blocks, ComparisonMethodTypes comparisonMethod,
           double perUnitOfChanges, int minNumLines)
        {
            if (blocks == null || blocks.Count == 0)
                return null;

            Dictionary<DifferencesBlock, TextBlockGroup> textBlockGroupByDiffBlock =
                CalculateTextBlockGroups(blocks, comparisonMethod);

            List<MoveInfo> moves = new List<MoveInfo>();

            foreach (DifferencesBlock originalDiffBlock in blocks)
            {
                TextBlockGroup gr;

                if (!textBlockGroupByDiffBlock.TryGetValue(originalDiffBlock, out gr))
                    continue;

                if (IsReplaceBlock(gr, perUnitOfChanges))
                    continue;

                SearchMoveDestination(gr.BaseTextBlock, originalDiffBlock, blocks,
                    comparisonMethod, perUnitOfChanges, minNumLines,
                    true, moves, textBlockGroupByDiffBlock);

                SearchMoveDestination(gr.CompareTextBlock, originalDiffBlock, blocks,
                    comparisonMethod, perUnitOfChanges, minNumLines,
                    false, moves, textBlockGroupByDiffBlock);
            }

            List<MoveBlock> ret = new List<MoveBlock>();
            foreach (MoveInfo move in moves)
                ret.Add(move.Move);

            return ret;
        }

        static Dictionary<DifferencesBlock, TextBlockGroup> CalculateTextBlockGroups(IList blocks, ComparisonMethodTypes comparisonMethod)
        {
            Dictionary<DifferencesBlock, TextBlockGroup> textBlockGroupByDiffBlock =
                new Dictionary<DifferencesBlock, TextBlockGroup>(blocks.Count);

            foreach (DifferencesBlock block in blocks)
                textBlockGroupByDiffBlock[block] =
                    new TextBlockGroup(block, comparisonMethod);

            return textBlockGroupByDiffBlock;
        }

        /// <summary>
        /// The budget is the larger side's element count times the ratio, rounded up: 10 and 8
        /// elements at 0.25 give 3. Any non-negative count then marks the block as a replacement
        /// rather than a move.
        /// </summary>
        static bool IsReplaceBlock(TextBlockGroup gr, double perUnitOfChanges)
        {
            int maxDifferences = (int)Math.Ceiling(
                Math.Max(gr.BaseTextBlock.NumElements, gr.CompareTextBlock.NumElements)
                * perUnitOfChanges);

            return GetNumDifferences(
                gr.BaseTextBlock, gr.CompareTextBlock, maxDifferences) > -1;
        }

        /// <summary>
        /// Finds the best destination for one side of targetBlock. The budget starts at the element
        /// count times the ratio, truncated, and is tightened below any move already spanning this
        /// block or recorded for a block pair, so only strictly better matches are kept. A recorded
        /// exact match ends the search. GetMoveCandidate lowers maxD through ref on each hit, so
        /// the last candidate built is the best one, and an exact match stops the loop.
        /// </summary>
        static void SearchMoveDestination(
            TextBlock tBlock,
            DifferencesBlock targetBlock,
            IList blocks,
            ComparisonMethodTypes comparisonMethod,
            double perUnitOfChanges,
            int minNumLines,
            bool bSource,
            List<MoveInfo> moves,
            Dictionary<DifferencesBlock, TextBlockGroup> textBlockGroupByDiffBlock)
        {
            if (tBlock.NumLines < minNumLines)
                return;

            int maxD = (int)(tBlock.NumElements * perUnitOfChanges);

            //getting the lowest maxDifferences for target block and source block
            MoveInfo blockTargetInfo = GetMoveForBlock(targetBlock, bSource, moves);
            if (blockTargetInfo != null)
            {
                //because maxD is filled with textBlock changes related to comparedBlocks mayor set.
                if (blockTargetInfo.numDiffs == 0)
                    return;

                maxD = Math.Min(maxD, blockTargetInfo.numDiffs - 1);
            }

            DifferenceRange mvCandidate = null;
            MoveInfo moveResult = null;

            foreach (DifferencesBlock diffBlock in blocks)
            {
                if (diffBlock == targetBlock)
                    continue;

                TextBlockGroup gr;
                if (!textBlockGroupByDiffBlock.TryGetValue(diffBlock, out gr))
                    continue;

                MoveInfo blockComparedInfo = GetMoveInfoForBlocks(targetBlock, diffBlock, bSource, moves);
                if (blockComparedInfo != null)
                {
                    //because maxD is filled with textBlock changes related to comparedBlocks mayor set. 
                    if (blockComparedInfo.numDiffs == 0)
                        return;

                    maxD = Math.Min(maxD, blockComparedInfo.numDiffs - 1);
                }

                // With bSource true, this block's base text is compared with the other block's
                // compare text; with false, the roles are reversed.
                TextBlock comparedTextBlock = (bSource ?
                    gr.CompareTextBlock : gr.BaseTextBlock);

                mvCandidate = GetMoveCandidate(tBlock, comparedTextBlock, minNumLines, ref maxD);
                if (mvCandidate == null)
                    continue;

                moveResult = BuildMoveInfo(diffBlock, targetBlock, tBlock, bSource, maxD, mvCandidate);

                if (maxD == 0)
                    break;
            }

            if (moveResult == null)
                return;

            // Looks up any move recorded for the same source and compare pair. That move is
            // overwritten only when the new one has fewer differences.
            MoveInfo reverseMove = GetReverseMove(moveResult, moves);
            if (reverseMove == null)
            {
                moves.Add(moveResult);
                return;
            }

            if (moveResult.numDiffs < reverseMove.numDiffs)
            {
                reverseMove.numDiffs = moveResult.numDiffs;
                reverseMove.Move = moveResult.Move;
            }
        }

        /// <summary>
        /// After GetMoveCandidate, maxD holds one less than the candidate's count, so adding 1
        /// restores the count; a maxD of 0 is recorded as 0. The text block's absolute lines become
        /// the range on its own side, and the candidate becomes the range on the other side.
        /// </summary>
        static MoveInfo BuildMoveInfo(DifferencesBlock diffBlock,
            DifferencesBlock targetDiffBlock,
            TextBlock textBlock, bool bSource, int maxD, DifferenceRange mvCandidate)
        {
            MoveInfo info = new MoveInfo();

            info.numDiffs = (maxD == 0) ? 0 : maxD + 1;

            if (bSource)
            {
                info.SourceBlock = targetDiffBlock;
                info.CompareBlock = diffBlock;

                info.Move = new MoveBlock(
                    new DifferenceRange(textBlock.AbsoluteStartLine, textBlock.AbsoluteEndLine),
                    mvCandidate);

                return info;
            }

            info.SourceBlock = diffBlock;
            info.CompareBlock = targetDiffBlock;

            info.Move = new MoveBlock(
                mvCandidate,
                new DifferenceRange(textBlock.AbsoluteStartLine, textBlock.AbsoluteEndLine));

            return info;
        }

        /// <summary>
        /// Returns a move whose source block (or compare block, when bSource is false) is this
        /// block and whose range on that side spans the block's whole base (or compare) range.
        /// </summary>
        static MoveInfo GetMoveForBlock(DifferencesBlock block, bool bSource, List<MoveInfo> moves)
        {
            foreach (MoveInfo move in moves)
            {
                if (bSource)
                {
                    if (move.SourceBlock != block)
                        continue;

                    if (move.Move.BaseRange.StartLine == block.InitialBasePosition
                        && move.Move.BaseRange.EndLine == block.EndBasePosition)
                    {
                        return move;
                    }

                    continue;
                }

                if (move.CompareBlock != block)
                    continue;

                if (move.Move.CompareRange.StartLine == block.InitialComparePosition
                    && move.Move.CompareRange.EndLine == block.EndComparePosition)
                {
                    return move;
                }
            }

            return null;
        }

        static MoveInfo GetReverseMove(MoveInfo move, List<MoveInfo> moves)
        {
            foreach (MoveInfo move2 in moves)
            {
                if (move2.SourceBlock == move.SourceBlock
                    && move2.CompareBlock == move.CompareBlock)
                    return move2;
            }

            return null;
        }

        /// <summary>
        /// Orders the pair as source and compare according to bSource, then returns the first move
        /// recorded for exactly that pair.
        /// </summary>
        static MoveInfo GetMoveInfoForBlocks(
            DifferencesBlock targetBlock,
            DifferencesBlock block,
            bool bSource,
            List<MoveInfo> moves)
        {
            if (moves.Count == 0)
                return null;

            DifferencesBlock sourece = bSource ? targetBlock : block;
            DifferencesBlock compareBlock = !bSource ? targetBlock : block;

            foreach (MoveInfo move in moves)
            {
                if (move.SourceBlock == sourece
                    && move.CompareBlock == compareBlock)
                    return move;
            }

            return null;
        }

        /// <summary>
        /// First compares the whole target block. A hit makes its full range the candidate and
        /// lowers maxD to one less than the count, and an exact hit returns at once. Only when the
        /// target has more lines than the source does a sliding window look for a sub-range with
        /// fewer differences. Without a whole-block hit, that search runs only if
        /// IsValidMoveSlidingWindowCandidate does not rule it out, and a window hit replaces the
        /// whole-block candidate.
        /// </summary>
        internal static DifferenceRange GetMoveCandidate(
            TextBlock sourceBlock,
            TextBlock targetBlock,
            int minNumLines,
            ref int maxD)
        {
            if (targetBlock.NumLines < minNumLines)
                return null;

            DifferenceRange mvCandidate = null;
            int numDifferences = GetNumDifferences(sourceBlock, targetBlock, maxD);

            if (numDifferences > -1)
            {
                mvCandidate = new DifferenceRange(
                    targetBlock.AbsoluteStartLine,
                    targetBlock.AbsoluteEndLine);

                if (numDifferences == 0)
                {
                    //Both block are the same. We do not have to go further
                    maxD = 0;
                    return mvCandidate;
                }

                maxD = numDifferences - 1;
            }

            //If we have found a candidate we still have to look for a bigger one
            //but only in the target block and we will use a sliding window
            //Note that we will only do this if the target block is bigger than the source
            if (targetBlock.NumLines <= sourceBlock.NumLines)
                return mvCandidate;

            //if we're not going to look for the sub blocks we check if we have to continue
            if (mvCandidate == null && !IsValidMoveSlidingWindowCandidate(sourceBlock, targetBlock, maxD))
            {
                return null;
            }

            DifferenceRange slidingWindowMvCandidate = GetMoveSlidingWindowCandidate(sourceBlock,
                targetBlock, ref maxD);

            if (slidingWindowMvCandidate != null)
                return slidingWindowMvCandidate;

            return mvCandidate;
        }

        /// <summary>
        /// Widens the budget by the element-count gap between the blocks and checks the whole
        /// target against it. A budget over MAX_ALLOWED_D, or -2 from the count, is not taken as
        /// proof against a window, so both allow the search; only -1 rules it out.
        /// </summary>
        static bool IsValidMoveSlidingWindowCandidate(TextBlock sourceBlock,
            TextBlock targetBlock, int maxD)
        {
            maxD += Math.Abs(targetBlock.NumElements - sourceBlock.NumElements);
            if (maxD > FileDiff.MAX_ALLOWED_D)
            {
                return true;
            }

            int numDifferences = GetNumDifferences(sourceBlock, targetBlock, maxD);
            if (numDifferences == -2)
            {
                return true;
            }

            return numDifferences >= 0;
        }

        static DifferenceRange GetMoveSlidingWindowCandidate(TextBlock sourceBlock,
            TextBlock targetBlock, ref int maxD)
        {
            DifferenceRange mvCandidate = null;

            // Counts window sizes since the last hit; after 11 sizes in a row without one the
            // search stops and keeps the best candidate so far.
            int linesWithoutMatchCounter = 0;
            for (int blockSize = sourceBlock.NumLines; blockSize < targetBlock.NumLines; blockSize++)
            {
                //don't try to find a new candidate if we're trying that for many
                //blockSizes
                if (linesWithoutMatchCounter > 10)
                {
                    return mvCandidate;
                }

                linesWithoutMatchCounter++;

                bool foundSameIndexesButLess = true;

                for (int i = 0; i <= (targetBlock.NumLines - blockSize); i++)
                {
                    var subBlock = targetBlock.BuildSubTextBlock(i, blockSize);

                    int numDifferences = GetNumDifferences(sourceBlock, subBlock, maxD);

                    // A window beyond the budget that also has more elements than the source is
                    // skipped without clearing the flag. If every window of a size is skipped this
                    // way, larger sizes are not tried.
                    if (numDifferences == -2 && sourceBlock.NumElements < subBlock.NumElements)
                    {
                        continue;
                    }

                    foundSameIndexesButLess = false;

                    if (numDifferences < 0)
                        continue;

                    linesWithoutMatchCounter = 0;

                    //save new candidate
                    mvCandidate = new DifferenceRange(
                        targetBlock.AbsoluteStartLine + i,
                        targetBlock.AbsoluteStartLine + i + blockSize - 1);

                    // An exact window match ends the search with maxD 0, which callers read as an
                    // exact move.
                    if (numDifferences == 0)
                    {
                        //if there are no differences it does not makes sense to continue looking as we have already
                        //found the biggest block matching
                        maxD = 0;
                        return mvCandidate;
                    }

                    maxD = numDifferences - 1;
                }

                if (foundSameIndexesButLess)
                    return mvCandidate;
            }

            return mvCandidate;
        }
    }

    /// <summary>
    /// Pending additions at one base position, LastAddedLine, which is -1 when the group is empty.
    /// The pairing logic can advance LastAddedLine as additions inside a removal run join.
    /// </summary>
    class AddDifferencesGroup
    {
        internal DiffCollection AddedLines { get; set; }
        internal int LastAddedLine { get; set; }

        public AddDifferencesGroup()
        {
            AddedLines = new DiffCollection();
            LastAddedLine = -1;
        }

        public AddDifferencesGroup(ItemDiff difference)
        {
            AddedLines = new DiffCollection();

            LastAddedLine = difference.BasePosition;
            AddedLines.Add(difference);
        }
    }

    /// <summary>
    /// A run of removals at consecutive base positions from FirstDeletedLine to LastDeletedLine,
    /// both -1 when empty.
    /// </summary>
    class RemoveDifferencesGroup
    {
        internal DiffCollection DeletedLines { get; set; }
        internal int FirstDeletedLine { get; set; }
        internal int LastDeletedLine { get; set; }

        public RemoveDifferencesGroup()
        {
            DeletedLines = new DiffCollection();
            FirstDeletedLine = -1;
            LastDeletedLine = -1;
        }

        public RemoveDifferencesGroup(ItemDiff difference)
        {
            DeletedLines = new DiffCollection();

            FirstDeletedLine = difference.BasePosition;
            LastDeletedLine = difference.BasePosition;
            DeletedLines.Add(difference);
        }
    }

    /// <summary>
    /// One candidate move between two difference blocks. numDiffs is its difference count, 0 for an
    /// exact match, and later searches use it to tighten their budget.
    /// </summary>
    internal class MoveInfo
    {
        internal DifferencesBlock SourceBlock { get; set; }
        internal DifferencesBlock CompareBlock { get; set; }

        internal MoveBlock Move { get; set; }

        internal int numDiffs;
    }
}
