/*
 * Holds the line-number tables that align the contributors of a diff or merge on shared virtual
 * rows, and indexes one such table back from real lines to rows. Each list position is a virtual
 * row. A value of VIRTUAL_LINE (0) marks a padding row with no real line, and other values are
 * one-based real line numbers. VirtualLinesMapping pairs left and right, the three-way and merge
 * classes hold three and four columns, and VirtualMappingIndex inverts a single column for
 * lookups.
 */
using System.Collections.Generic;


namespace Codice.CM.Client.Differences.Graphic
{
    public class VirtualLinesMapping
    {
        public const int VIRTUAL_LINE = 0;

        public List<int> Left;
        public List<int> Right;

        public VirtualLinesMapping()
        {
            Left = new List<int>();
            Right = new List<int>();
        }

        /// <summary>
        /// Copies the integers into new lists sized to the source, so later edits to the clone
        /// leave the original's lists untouched.
        /// </summary>
        public static VirtualLinesMapping Clone(VirtualLinesMapping mapping)
        {
            VirtualLinesMapping res = new VirtualLinesMapping();

            res.Left = new List<int>(mapping.Left.Count);
            res.Right = new List<int>(mapping.Right.Count);

            foreach (int eachLine in mapping.Left)
                res.Left.Add(eachLine);

            foreach (int eachLine in mapping.Right)
                res.Right.Add(eachLine);

            return res;
        }
    }

    public class MergeVirtualLinesMapping
    {
        /// <summary>
        /// The getters hand out the live lists, so callers fill the mapping by adding to them.
        /// </summary>
        public List<int> Src { get { return mSrc; } }
        public List<int> Base { get { return mBase; } }
        public List<int> Dst { get { return mDst; } }
        public List<int> Result { get { return mResult; } }

        public MergeVirtualLinesMapping()
        {
            mSrc = new List<int>();
            mBase = new List<int>();
            mDst = new List<int>();
            mResult = new List<int>();
        }

        List<int> mSrc;
        List<int> mBase;
        List<int> mDst;
        List<int> mResult;
    }

    public class ThreeWayVirtualLinesMapping
    {
        public List<int> Src;
        public List<int> Base;
        public List<int> Dst;

        public ThreeWayVirtualLinesMapping()
        {
            Src = new List<int>();
            Base = new List<int>();
            Dst = new List<int>();
        }
    }

    public class VirtualMappingIndex
    {
        public VirtualMappingIndex(List<int> mapping)
        {
            // The key is the real line number
            // The index is the virtual line number

            for (int i = 0; i < mapping.Count; i++)
            {
                int lineNum = mapping[i];

                // Space between real lines
                if (lineNum == 0)
                    continue;

                // When a real line appears on several rows, the first row wins; for example, [1,
                // 0, 2, 2] indexes 1 to row 0 and 2 to row 2.
                if (mIndex.ContainsKey(lineNum))
                    continue;

                mIndex.Add(lineNum, i);
            }
        }

        public int GetLineIndex(int line)
        {
            // The argument is zero-based and shifted to the one-based key; a line that never
            // appears gives -1.
            if (!mIndex.ContainsKey(line + 1))
                return -1;

            return mIndex[line + 1];
        }

        Dictionary<int, int> mIndex = new Dictionary<int, int>();
    }
}
