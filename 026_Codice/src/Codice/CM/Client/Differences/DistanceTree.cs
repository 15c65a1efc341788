/*
 * Provides the shared search for one direction of a line diff and a light tree that remembers only
 * its newest level. DiffTreeBase grows a tree one level at a time: level D holds one node per
 * diagonal, a diagonal being base index minus compare index, each built from the two neighbouring
 * nodes of level D-1 and then extended over runs of equal elements. SearchCoincidence tests a tree
 * against one running the other way and, when their paths meet on a shared diagonal, records the
 * meeting node in both. Subclasses decide how levels are stored; DistanceTree drops older levels,
 * so it can find where paths meet and at which level, but cannot rebuild the path.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Codice.CM.Client.Differences
{
    abstract class DiffTreeBase
	{
        /// <summary>
        /// +1 searches forward, with indexes naming the last matched element; -1 searches backward,
        /// with indexes naming the next element still to compare.
        /// </summary>
        protected internal sbyte mSense;
        /// <summary>
        /// The root's diagonal; levels are laid out relative to it, while diagonals passed between
        /// methods stay absolute so two trees can be compared.
        /// </summary>
        protected internal int mDiagonalDisplacement;
        protected internal IDiffComparable mBaseFile;
        protected internal IDiffComparable mCompareFile;

        protected internal DiffTreeBase (
            int startBaseIndex,
            int startCompareIndex, bool directSense,
            IDiffComparable baseFile,
            IDiffComparable compareFile)
        {
            if (baseFile == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullBaseFile));
            }

            if (compareFile == null)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NullCompareFile));
            }

            mBaseFile = baseFile;
            mCompareFile = compareFile;

            if (directSense)
            {
                mSense = +1;
                // The root is moved to the end of the first run of equal elements; starting at
                // (-1, -1) with base A B C and compare A B D it ends at (1, 1).
                SearchLcsDirect(ref startBaseIndex, ref startCompareIndex);
            }
            else
            {
                mSense = -1;
                SearchLcsReverse(ref startBaseIndex, ref startCompareIndex);
            }

            mDiagonalDisplacement = startBaseIndex - startCompareIndex;
            DifferenceTreeNode root = new DifferenceTreeNode(
                startBaseIndex, startCompareIndex);

            bool bIsSolutionSheet = false;
            IsValidNode(root, out bIsSolutionSheet);

            SaveRoot(root);

            // If that opening run already reaches the end for this direction, the root itself is
            // the solution.
            if (bIsSolutionSheet)
                SaveSolutionSheet(mDiagonalDisplacement);
        }

        internal int DiagonalDisplacement
        {
            get { return mDiagonalDisplacement; }
        }

        internal DifferenceTreeNode SolutionSheet { get { return GetSolutionSheet(); } }

        protected internal int GetIndex(int level, int diagonal)
        {
            // Example: with displacement 2 at level 2, diagonal 2 is relative 0 and maps to index
            // 1, diagonals 0 and 4 map to 0 and 2, and anything outside 0 to 4 gives -1.
            diagonal = diagonal - mDiagonalDisplacement;
            if (diagonal < -level || diagonal > level)
            {
                return -1;
            }

            return (diagonal + level) / 2;
        }

        protected internal int GetMinDiagonal()
        {
            return -GetLastLevel() + mDiagonalDisplacement;
        }

        protected internal int GetMaxDiagonal()
        {
            return GetLastLevel() + mDiagonalDisplacement;
        }

        /// <summary>
        /// D must be one more than the newest level: the previous level is read at indexes 0 to
        /// D-1, and any other D leads to wrong or out-of-range indexes.
        /// </summary>
        internal void AddLevel(int D)
        {
            IList levelNodes = CreateLevelNodesList(D);

            DifferenceTreeNode kMinusNode = DifferenceTreeNode.Empty;
            // Index 0 sits on the lowest diagonal, so it has only a plus neighbour: index 0 of the
            // previous level, one diagonal higher.
            DifferenceTreeNode kPlusNode = GetLastLevelNodeByIndex(0);
            int diagonal = -D + mDiagonalDisplacement;
            CalculateNodeForDiagonal(
                kMinusNode, kPlusNode, diagonal, 0, levelNodes);

            for (int i = 1; i < D; i++)
            {
                kMinusNode = kPlusNode;
                kPlusNode = GetLastLevelNodeByIndex(i);
                diagonal = diagonal + 2;
                CalculateNodeForDiagonal(
                    kMinusNode, kPlusNode, diagonal, i, levelNodes);
            }

            kMinusNode = kPlusNode;
            kPlusNode = DifferenceTreeNode.Empty;
            // The top diagonal has only a minus neighbour, the last node of the previous level.
            CalculateNodeForDiagonal(
                kMinusNode, kPlusNode, diagonal + 2, D, levelNodes);
            
            SaveLevelNodeList(D, levelNodes);
        }

        protected internal bool IsPlusPathTheMoreAvanced(
            DifferenceTreeNode kMinusNode, DifferenceTreeNode kPlusNode)
        {
            // An empty plus neighbour loses and an empty minus neighbour makes plus win; with both
            // present, forward takes plus only when its base index is strictly larger, while
            // backward takes plus when its base index is equal or smaller, so ties go to minus
            // forward and to plus backward.
            if (kPlusNode.IsEmpty)
            {
                return false;
            }
            else if
                (kMinusNode.IsEmpty)
            {
                return true;
            }
            else
            {
                if (mSense == 1)
                {
                    if (kMinusNode.BaseIndex < kPlusNode.BaseIndex)
                    {
                        return true;
                    }
                }
                else
                {
                    if (!(kMinusNode.BaseIndex < kPlusNode.BaseIndex))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected internal bool IsValidNode(DifferenceTreeNode node, out bool bIsSolutionSheet)
        {
            bIsSolutionSheet = false;
            if (mSense == 1)
            {
                // Forward nodes may not pass the last element, and reaching the last element of
                // both files is the solution.
                if ((node.CompareIndex >= mCompareFile.NumElements)
                    || (node.BaseIndex >= mBaseFile.NumElements))
                {
                    return false;
                }

                if (node.CompareIndex == mCompareFile.NumElements - 1
                    && node.BaseIndex == mBaseFile.NumElements - 1)
                {
                    bIsSolutionSheet = true;
                }
            }
            else
            {
                // Backward nodes may go down to -1, one before the first element, and -1 on both
                // sides is the solution.
                if ((node.CompareIndex < -1) || (node.BaseIndex < -1))
                {
                    return false;
                }

                if (node.CompareIndex == -1 && node.BaseIndex == -1)
                {
                    bIsSolutionSheet = true;
                }
            }
            return true;
        }

        protected internal void SearchLcs(ref int baseIndex, ref int compareIndex)
        {
            if (mSense == 1)
            {
                SearchLcsDirect(ref baseIndex, ref compareIndex);
            }
            else
            {
                SearchLcsReverse(ref baseIndex, ref compareIndex);
            }
        }

        private void SearchLcsDirect(ref int baseIndex, ref int compareIndex)
        {
            bool bIsString = true;
            do
            {
                // Stops before the next element would lie past the end of either file.
                if ((baseIndex + 1 >= mBaseFile.NumElements)
                    || (compareIndex + 1 >= mCompareFile.NumElements))
                {
                    break;
                }

                // mSense is +1 here, so this compares the elements just after the current indexes.
                if (mBaseFile.GetElement(baseIndex + mSense)
                    .Equals(mCompareFile.GetElement(compareIndex + mSense)))
                {
                    baseIndex = baseIndex + 1;
                    compareIndex = compareIndex + 1;
                }
                else
                {
                    bIsString = false;
                }
            }
            while (bIsString);
        }

        private void SearchLcsReverse(ref int baseIndex, ref int compareIndex)
        {
            bool bIsString = true;
            do
            {
                // Stops once either index drops below 0, leaving that index at -1.
                if (baseIndex < 0 || compareIndex < 0)
                {
                    break;
                }
                    
                if (mBaseFile.GetElement(baseIndex)
                        .Equals(mCompareFile.GetElement(compareIndex)))
                {
                    baseIndex = baseIndex - 1;
                    compareIndex = compareIndex - 1;
                }
                else
                {
                    bIsString = false;
                }
            }
            while (bIsString);
        }

        internal bool SearchCoincidence(DiffTreeBase tree)
        {
            if (IsLastLevelEmpty() || tree.IsLastLevelEmpty())
            {
                return false;
            }

            //return false if the diagonal are not overlapped
            if (!AreDiagonalsOverlaped(tree))
            {
                return false;
            }

            int level = GetLastLevel();
            // Walks this tree's newest level from its lowest diagonal upward in steps of two,
            // index i matching diagonal min + 2i; diagonals outside the other tree's level come
            // back empty and are skipped.
            int diagonal = GetMinDiagonal();
            for (int i = 0; i <= level; i++)
            {
                // Test if in other tree exists that diagonal
                DifferenceTreeNode compareNode = tree.GetLastLevelNode(diagonal);
                diagonal = diagonal + 2;

                if (compareNode.IsEmpty)
                {
                    continue;
                }

                DifferenceTreeNode node = GetLastLevelNodeByIndex(i);
                if (node.IsEmpty)
                {
                    continue;
                }

                // If the paths are crossed or are close:
                // The solution is in the next iteration.
                if (PathOverlaps(node, compareNode))
                {
                    // diagonal was already advanced, so the matched one is diagonal - 2; both
                    // trees record their node on it.
                    SaveSolutionSheet(diagonal - 2);
                    tree.SaveSolutionSheet(diagonal - 2);
                    return true;
                }
            }

            return false;
        }

        protected internal bool AreDiagonalsOverlaped(DiffTreeBase tree)
        {
            int maxDiagonal = GetMaxDiagonal();
            int minCompareDiagonal = tree.GetMinDiagonal();

            // Each tree covers root diagonal minus level to root diagonal plus level, and the
            // ranges are disjoint when one ends below the other's start; a tree at level 1 around
            // 0 covers -1 to 1 and one at level 1 around 4 covers 3 to 5, so they do not overlap.
            if (maxDiagonal < minCompareDiagonal)
                return false;

            int minDiagonal = GetMinDiagonal();
            int maxCompareDiagonal = tree.GetMaxDiagonal();

            if (minDiagonal > maxCompareDiagonal)
                return false;

            return true;
        }

        private bool PathOverlaps(
            DifferenceTreeNode node, DifferenceTreeNode compareNode)
        {
            if (mSense == 1)
            {
                // The paths meet once this forward node has reached or passed the other tree's
                // node on the same diagonal, for instance forward base 5 against backward base 4;
                // the backward test mirrors it.
                if (!(node.BaseIndex < compareNode.BaseIndex))
                {
                    return true;
                }
            }
            else
            {
                if (!(node.BaseIndex > compareNode.BaseIndex))
                {
                    return true;
                }
            }

            return false;
        }

        protected internal abstract void SaveRoot(DifferenceTreeNode root);

        protected internal abstract DifferenceTreeNode GetLastLevelNode(int diagonal);

        protected internal abstract DifferenceTreeNode GetLastLevelNodeByIndex(int index);

        protected internal abstract int GetLastLevel();

        protected internal abstract bool IsLastLevelEmpty();

        protected internal abstract IList CreateLevelNodesList(int level);

        protected internal abstract void CalculateNodeForDiagonal(
            DifferenceTreeNode kMinusNode, DifferenceTreeNode kPlusNode,
            int diagonal, int index, IList levelNodes);

        protected internal abstract void SaveLevelNodeList(
            int level, IList levelNodes);

        protected internal abstract DifferenceTreeNode GetSolutionSheet();

        protected internal abstract void SaveSolutionSheet(int diagonal);
	}

    class DistanceTree : DiffTreeBase
    {
        /// <summary>
        /// Only the newest level is kept, and SaveLevelNodeList replaces it without copying.
        /// </summary>
        DifferenceTreeNode[] mLastLevelNodes;
        int mLevel = 0;
        DifferenceTreeNode mSolutionSheet =
            DifferenceTreeNode.Empty;

        internal DistanceTree(
            int startBaseIndex,
            int startCompareIndex, bool directSense,
            IDiffComparable baseFile,
            IDiffComparable compareFile) :
            base(startBaseIndex, startCompareIndex,
                directSense, baseFile, compareFile)
        {
        }

        protected internal override IList CreateLevelNodesList(int level)
        {
            return new DifferenceTreeNode[level + 1];
        }

        protected internal override int GetLastLevel()
        {
            return mLevel;
        }

        protected internal override DifferenceTreeNode GetLastLevelNode(int diagonal)
        {
            int index = GetIndex(mLevel, diagonal);
            if (index == -1)
                return DifferenceTreeNode.Empty;

            return mLastLevelNodes[index];
        }

        protected internal override DifferenceTreeNode GetLastLevelNodeByIndex(int index)
        {
            return mLastLevelNodes[index];
        }

        protected internal override DifferenceTreeNode GetSolutionSheet()
        {
            return mSolutionSheet;
        }

        protected internal override bool IsLastLevelEmpty()
        {
            return mLastLevelNodes == null || mLastLevelNodes.Length == 0;
        }

        protected internal override void SaveLevelNodeList(
            int level, IList levelNodes)
        {
            mLevel = level;
            // The cast requires the array made by CreateLevelNodesList, and that array itself
            // becomes the stored level.
            mLastLevelNodes = (DifferenceTreeNode[])levelNodes;
        }

        protected internal override void SaveRoot(DifferenceTreeNode root)
        {
            mLevel = 0;
            mLastLevelNodes = new DifferenceTreeNode[] { root };
        }

        protected internal override void SaveSolutionSheet(int diagonal)
        {
            // Stores the bare node on that diagonal of the newest level, or Empty when the
            // diagonal lies outside the level's range.
            mSolutionSheet = GetLastLevelNode(diagonal);
        }

        protected internal override void CalculateNodeForDiagonal(
            DifferenceTreeNode kMinusNode,
            DifferenceTreeNode kPlusNode,
            int diagonal,
            int index,
            IList levelNodes)
        {
            levelNodes[index] = GetNodeForDiagonal(kMinusNode, kPlusNode, diagonal);
        }

        DifferenceTreeNode GetNodeForDiagonal(
            DifferenceTreeNode kMinusNode, DifferenceTreeNode kPlusNode, int diagonal)
        {
            if (kMinusNode.IsEmpty && kPlusNode.IsEmpty)
            {
                return DifferenceTreeNode.Empty;
            }

            int baseIndex;
            // Same neighbour choice as DifferenceTree but without a parent index, since this tree
            // never walks back.
            if (IsPlusPathTheMoreAvanced(kMinusNode, kPlusNode))
            {
                baseIndex = kPlusNode.BaseIndex;
                if (mSense == -1)
                {
                    baseIndex--;
                }
            }
            else
            {
                baseIndex = kMinusNode.BaseIndex;
                if (mSense == 1)
                {
                    baseIndex++;
                }
            }

            int compareIndex = baseIndex - diagonal;
            SearchLcs(ref baseIndex, ref compareIndex);

            DifferenceTreeNode newNode = new DifferenceTreeNode(baseIndex, compareIndex);
            bool bIsSolutionSheet = false;
            if (!IsValidNode(newNode, out bIsSolutionSheet))
            {
                return DifferenceTreeNode.Empty;
            }

            // A node reaching the end for this direction is recorded at once, before the level is
            // saved.
            if (bIsSolutionSheet)
                mSolutionSheet = newNode;

            return newNode;
        }
    }
}
