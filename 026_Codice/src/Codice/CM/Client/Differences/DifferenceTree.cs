/*
 * Runs one direction of a diagonal-by-diagonal edit search and keeps every level, so the chosen
 * path can be turned back into added and removed lines. DiffTreeBase drives the search through
 * AddLevel and SearchCoincidence and calls back into the overrides here; each node also records
 * the index of the node it came from in the previous level. Once a solution node is set,
 * ObtainDifferences follows those parent indexes down to the root, emitting one add or remove item
 * per step, and returns them in file order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Codice.CM.Client.Differences
{
    class DifferenceTree : DiffTreeBase
    {
        /// <summary>
        /// The newest level; SaveLevelNodeList pushes it into mLevelNodes before replacing it, so
        /// mLevelNodes[k] holds level k and the list's count equals the newest level's number.
        /// </summary>
        DifferenceTreeNodeWithParent[] mLastLevelNodes;
        List<List<DifferenceTreeNodeWithParent>> mLevelNodes =
            new List<List<DifferenceTreeNodeWithParent>>();
        DifferenceTreeNodeWithParent mSolutionSheet =
            DifferenceTreeNodeWithParent.Empty;

        internal DifferenceTree(
            int startBaseIndex, int startCompareIndex, bool directSense,
            IDiffComparable baseFile,
            IDiffComparable compareFile) :
            base(startBaseIndex, startCompareIndex, directSense, 
                baseFile, compareFile)
        {
        }

        protected internal override IList CreateLevelNodesList(int level)
        {
            // Level D has one slot per diagonal from -D to +D in steps of two, hence D + 1 slots.
            return new DifferenceTreeNodeWithParent[level + 1];
        }

        protected internal override int GetLastLevel()
        {
            return mLevelNodes.Count;
        }

        protected internal override DifferenceTreeNode GetLastLevelNode(int diagonal)
        {
            int index = GetIndex(GetLastLevel(), diagonal);
            if (index == -1)
                return DifferenceTreeNode.Empty;

            return GetLastLevelNodeByIndex(index);
        }

        protected internal override DifferenceTreeNode GetLastLevelNodeByIndex(int index)
        {
            return mLastLevelNodes[index].Node;
        }

        protected internal override DifferenceTreeNode GetSolutionSheet()
        {
            if (mSolutionSheet.IsEmpty)
                return DifferenceTreeNode.Empty;

            return mSolutionSheet.Node;
        }

        protected internal override bool IsLastLevelEmpty()
        {
            return mLastLevelNodes == null || mLastLevelNodes.Length == 0;
        }

        protected internal override void SaveLevelNodeList(
            int level, IList levelNodes)
        {
            // Copies the outgoing level into the history before the new one replaces it; after
            // SaveRoot, the first call stores the root as level 0.
            mLevelNodes.Add(
                new List<DifferenceTreeNodeWithParent>(mLastLevelNodes));

            mLastLevelNodes = new DifferenceTreeNodeWithParent[levelNodes.Count];
            // Copied into a fresh array, so later writes to levelNodes do not reach the saved
            // level.
            levelNodes.CopyTo(mLastLevelNodes, 0);
        }

        protected internal override void SaveRoot(DifferenceTreeNode root)
        {
            DifferenceTreeNodeWithParent rootParent = 
                new DifferenceTreeNodeWithParent(root);
            // The root gets no parent index, which is what IsRoot checks for.
            mLastLevelNodes = new DifferenceTreeNodeWithParent[] { rootParent };
        }

        protected internal override void SaveSolutionSheet(int diagonal)
        {
            int index = GetIndex(GetLastLevel(), diagonal);
            if (index == -1)
                return;

            // Keeps the node together with its parent link, which ObtainDifferences needs to walk
            // back.
            mSolutionSheet = mLastLevelNodes[index];
        }

        protected internal override void CalculateNodeForDiagonal(
            DifferenceTreeNode kMinusNode,
            DifferenceTreeNode kPlusNode,
            int diagonal,
            int index,
            IList levelNodes)
        {
            levelNodes[index] = GetNodeForDiagonal(
                kMinusNode, kPlusNode, diagonal, index);
        }

        DifferenceTreeNodeWithParent GetNodeForDiagonal(
            DifferenceTreeNode kMinusNode, DifferenceTreeNode kPlusNode,
            int diagonal, int index)
        {
            if (kMinusNode.IsEmpty && kPlusNode.IsEmpty)
            {
                return DifferenceTreeNodeWithParent.Empty;
            }

            int baseIndex;
            int parentIndex;
            // Coming from the k+1 node keeps the parent at the same index, since index i of level
            // D-1 sits on diagonal k+1; coming from k-1 uses index - 1. Forward, the plus step
            // advances the compare side and the minus step the base side; backward, the plus step
            // moves the base side back and the minus step the compare side.
            if (IsPlusPathTheMoreAvanced(kMinusNode, kPlusNode))
            {
                baseIndex = kPlusNode.BaseIndex;
                if (mSense == -1)
                {
                    baseIndex--;
                }

                parentIndex = index;
            }
            else
            {
                baseIndex = kMinusNode.BaseIndex;
                if (mSense == 1)
                {
                    baseIndex++;
                }

                parentIndex = index - 1;
            }

            int compareIndex = baseIndex - diagonal;
            SearchLcs(ref baseIndex, ref compareIndex);

            // parentIndex is never negative, because at index 0 the minus neighbour is empty and
            // the plus branch is taken; it must stay below UInt16.MaxValue, which marks root and
            // empty nodes.
            DifferenceTreeNodeWithParent newNode =
                new DifferenceTreeNodeWithParent(
                    (ushort)parentIndex, baseIndex, compareIndex);
            bool bIsSolutionSheet = false;
            if (!IsValidNode(newNode.Node, out bIsSolutionSheet))
            {
                return DifferenceTreeNodeWithParent.Empty;
            }

            // A node reaching the end for this direction is recorded as the solution while the
            // level is still being built.
            if (bIsSolutionSheet)
                mSolutionSheet = newNode;

            return newNode;
        }

        internal DiffCollection ObtainDifferences()
        {
            // Raised when no level reached the end and no meeting point was saved.
            if (mSolutionSheet.IsEmpty)
            {
                throw new Exception(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.DiffNotSolutionFound));
            }

            DifferenceTreeNodeWithParent currentNode = mSolutionSheet;
            DiffCollection differences = new DiffCollection();

            int nodeLevel = GetLastLevel();
            DifferenceTreeNodeWithParent parentNode;
            while (!currentNode.IsRoot)
            {
                // The solution node sits on the newest level, so its parent lives in level
                // nodeLevel - 1; the level drops by one per step until the root is reached.
                parentNode = GetParent(nodeLevel, currentNode);
                if (parentNode.IsEmpty)
                    throw new Exception(DifferencesLocalization.GetString(
                        DifferencesLocalization.Name.DiffNotSolutionFound));

                if (IsAddDifference(parentNode, currentNode))
                {
                    InsertAddDifference(parentNode, ref differences);
                }
                else
                {
                    InsertRemoveDifference(parentNode, ref differences);
                }
                currentNode = parentNode;
                nodeLevel--;
            }

            if (mSense == 1)
            {
                // Forward, the walk runs from the end back toward the root at the start, so the
                // list is flipped; backward, the walk already moves toward the end.
                differences.InvertedOrder();
            }

            return differences;
        }


        private DifferenceTreeNodeWithParent GetParent(
            int nodeLevel, DifferenceTreeNodeWithParent node)
        {
            if (nodeLevel < 0 || nodeLevel > mLevelNodes.Count)
                return DifferenceTreeNodeWithParent.Empty;

            List<DifferenceTreeNodeWithParent> nodes = mLevelNodes[nodeLevel - 1];
            return nodes[node.ParentIndex];
        }

        bool IsAddDifference(
            DifferenceTreeNodeWithParent parentNode,
            DifferenceTreeNodeWithParent currentNode)
        {
            int parentDiagonal = parentNode.BaseIndex - parentNode.CompareIndex;
            int currentDiagonal = currentNode.BaseIndex - currentNode.CompareIndex;
            // A step from diagonal k to k + mSense moved the base side, which is a removal; any
            // other step moved the compare side, an addition.
            if (currentDiagonal == parentDiagonal + mSense)
            {
                return false;
            }

            return true;
        }

        void InsertAddDifference(
            DifferenceTreeNodeWithParent parentNode,
            ref DiffCollection differences)
        {
            // If the sense is direct the positions must be the next position
            // Else the positions are the same because they're indexes
            if (mSense == 1)
            {
                // Example: parent (1, 1) yields base position 2, compare position 3 and the
                // compare element at index 2.
                differences.Add(new ItemDiff(
                    parentNode.BaseIndex + 1, parentNode.CompareIndex + 2,
                    mCompareFile.GetElement(parentNode.CompareIndex + 1)));
            }
            else
            {
                // Example: parent (4, 6) yields base position 5, compare position 7 and the
                // compare element at index 6.
                differences.Add(new ItemDiff(
                    parentNode.BaseIndex + 1, parentNode.CompareIndex + 1,
                    mCompareFile.GetElement(parentNode.CompareIndex)));
            }
        }

        void InsertRemoveDifference(
            DifferenceTreeNodeWithParent parentNode,
            ref DiffCollection differences)
        {
            // If the sense is direct the position must be the next position
            // Else the position is the same because it's an index
            if (mSense == 1)
            {
                // Removals carry only the base element; with parent base 4 the element at index 5
                // is reported at position 6.
                differences.Add(new ItemDiff(
                    parentNode.BaseIndex + 2,
                    mBaseFile.GetElement(parentNode.BaseIndex + 1)));
            }
            else
            {
                differences.Add(new ItemDiff(
                    parentNode.BaseIndex + 1,
                    mBaseFile.GetElement(parentNode.BaseIndex)));
            }            
        }
    }

    struct DifferenceTreeNode
    {
        /// <summary>
        /// Marked by int.MinValue in both fields; default(DifferenceTreeNode) is (0, 0), not Empty,
        /// so emptiness must be checked through IsEmpty.
        /// </summary>
        internal static readonly DifferenceTreeNode Empty;

        int mBaseIndex;
        int mCompareIndex;

        internal int BaseIndex { get { return mBaseIndex; } }
        internal int CompareIndex { get { return mCompareIndex; } }
        internal bool IsEmpty
        {
            get
            {
                return mBaseIndex == Int32.MinValue && mCompareIndex == Int32.MinValue;
            }
        }

        internal DifferenceTreeNode(int baseIndex, int compareIndex)
        {
            mBaseIndex = baseIndex;
            mCompareIndex = compareIndex;
        }

        static DifferenceTreeNode()
        {
            Empty = new DifferenceTreeNode(Int32.MinValue, Int32.MinValue);
        }
    }

    struct DifferenceTreeNodeWithParent
    {
        /// <summary>
        /// UInt16.MaxValue as parent index means no parent: with an empty node it is Empty, with a
        /// real node it is the root. A default value has parent 0 and node (0, 0), so it is
        /// neither.
        /// </summary>
        internal static readonly DifferenceTreeNodeWithParent Empty;

        ushort mParentIndex;
        DifferenceTreeNode mNode;

        internal ushort ParentIndex { get { return mParentIndex; } }
        internal int BaseIndex { get { return mNode.BaseIndex; } }
        internal int CompareIndex { get { return mNode.CompareIndex; } }
        internal DifferenceTreeNode Node { get { return mNode; } }

        internal bool IsEmpty
        {
            get
            {
                return mNode.IsEmpty && mParentIndex == UInt16.MaxValue;
            }
        }

        internal bool IsRoot
        {
            get
            {
                return mParentIndex == UInt16.MaxValue && !mNode.IsEmpty;
            }
        }

        internal DifferenceTreeNodeWithParent(
            ushort parentIndex, int baseIndex, int compareIndex)
        {
            mNode = new DifferenceTreeNode(baseIndex, compareIndex);
            mParentIndex = parentIndex;
        }

        internal DifferenceTreeNodeWithParent(
            ushort parentIndex, DifferenceTreeNode node)
        {
            mNode = node;
            mParentIndex = parentIndex;
        }

        internal DifferenceTreeNodeWithParent(DifferenceTreeNode node)
        {
            mNode = node;
            mParentIndex = UInt16.MaxValue;
        }

        static DifferenceTreeNodeWithParent()
        {
            Empty = new DifferenceTreeNodeWithParent(
                UInt16.MaxValue, DifferenceTreeNode.Empty);
        }
    }
}
