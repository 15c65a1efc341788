/*
 * Holds what a diff view paints. That covers line-range regions with colors and flags, column
 * ranges inside single lines, and groupings of these for each side or named pane. DiffRegions and
 * DiffInsideLineRegions are filled by TextDiffInfoCalculator and RegionsInsideLineCalculator.
 * TextRegionChecker uses a region's lines and a view's first and last visible line to decide
 * whether any of it is on screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Codice.CM.Client.Differences.Graphic
{
    /// <summary>
    /// A span of lines from InitialLine to EndLine; every region starts out visible.
    /// </summary>
    public class TextRegion
    {
        public int InitialLine
        {
            get { return mInitialLine; }
            set { mInitialLine = value; }
        }

        public int EndLine
        {
            get { return mEndLine; }
            set { mEndLine = value; }
        }

        /// <summary>
        /// EndLine minus InitialLine, so a single-line region such as 4–4 reports 0 and a region of
        /// 4–7 reports 3.
        /// </summary>
        public int LineCount
        {
            get { return mEndLine - mInitialLine; }
        }

        public bool IsSingleLineRegion
        {
            get { return mInitialLine == mEndLine; }
        }

        public bool Visible
        {
            get { return mbIsVisible; }
            set { mbIsVisible = value; }
        }

        public TextRegion(int initialLine, int endLine)
        {
            mInitialLine = initialLine;
            mEndLine = endLine;
            mbIsVisible = true;
        }

        int mInitialLine;
        int mEndLine;
        bool mbIsVisible;
    }

    /// <summary>
    /// Adds a fill color, a border color and two flags. The three-argument constructor leaves
    /// BorderColor at its default.
    /// </summary>
    public class ColorTextRegion : TextRegion
    {
        public ArgbColor Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public ArgbColor BorderColor
        {
            get { return mBorderColor; }
            set { mBorderColor = value; }
        }

        public bool IsConflictContributorRegion
        {
            get { return mIsConflictContributorRegion; }
            set { mIsConflictContributorRegion = value; }
        }

        public bool IsMovedLaneRegion
        {
            get { return mIsMovedLaneRegion; }
            set { mIsMovedLaneRegion = value; }
        }

        public ColorTextRegion(int initialLine, int endLine, ArgbColor color)
            : base(initialLine, endLine)
        {
            mColor = color;
        }

        public ColorTextRegion(int initialLine, int endLine, ArgbColor color, ArgbColor borderColor)
            : this(initialLine, endLine, color)
        {
            mBorderColor = borderColor;
        }

        /// <summary>
        /// Copies the lines, Color, Visible and IsMovedLaneRegion into a new instance. BorderColor
        /// and IsConflictContributorRegion are not passed on and keep their defaults in the copy.
        /// </summary>
        public ColorTextRegion Clone()
        {
            return new ColorTextRegion(InitialLine, EndLine, Color)
            {
                Visible = this.Visible,
                IsMovedLaneRegion = this.IsMovedLaneRegion,
            };
        }

        ArgbColor mColor;
        ArgbColor mBorderColor;
        bool mIsConflictContributorRegion;
        bool mIsMovedLaneRegion;
    }

    /// <summary>
    /// A column range inside one line. RegionsInsideLineCalculator stores the end column
    /// inclusively and already shifted by the line's trimmed white space.
    /// </summary>
    public class ColorInsideLineTextRegion
    {
        public int InitialColumn
        {
            get { return mInitialColumn; }
            set { mInitialColumn = value; }
        }

        public int EndColumn
        {
            get { return mEndColumn; }
            set { mEndColumn = value; }
        }

        public ArgbColor Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public ColorInsideLineTextRegion(ArgbColor color, int initialColumn, int endColumn)
        {
            mColor = color;
            mInitialColumn = initialColumn;
            mEndColumn = endColumn;
        }

        ArgbColor mColor;
        int mInitialColumn;
        int mEndColumn;
    }

    /// <summary>
    /// Left and Right are public fields, so callers may replace the lists as well as fill them.
    /// </summary>
    public class DiffRegions
    {
        public List<ColorTextRegion> Left;
        public List<ColorTextRegion> Right;

        public DiffRegions()
        {
            Left = new List<ColorTextRegion>();
            Right = new List<ColorTextRegion>();
        }

        /// <summary>
        /// Makes a deep copy: it replaces the constructor's lists with new ones sized to the source
        /// and copies each region through ColorTextRegion.Clone. Changing a copied region leaves
        /// the source untouched.
        /// </summary>
        public static DiffRegions Clone(DiffRegions diffRegions)
        {
            DiffRegions clonedRegions = new DiffRegions();

            clonedRegions.Left = new List<ColorTextRegion>(
                diffRegions.Left.Count);
            clonedRegions.Right = new List<ColorTextRegion>(
                diffRegions.Right.Count);

            ColorTextRegion region;
            foreach (ColorTextRegion leftRegion in diffRegions.Left)
            {
                region = leftRegion;
                clonedRegions.Left.Add(region.Clone());
            }

            foreach (ColorTextRegion rightRegion in diffRegions.Right)
            {
                region = rightRegion;
                clonedRegions.Right.Add(region.Clone());
            }

            return clonedRegions;
        }
    }

    /// <summary>
    /// Holds the highlights for each side, keyed by line number. TextDiffInfoCalculator passes
    /// zero-based file lines as keys.
    /// </summary>
    public class DiffInsideLineRegions
    {
        public Dictionary<int, List<ColorInsideLineTextRegion>> Left
        {
            get { return mLeft; }
        }

        public Dictionary<int, List<ColorInsideLineTextRegion>> Right
        {
            get { return mRight; }
        }

        public DiffInsideLineRegions()
        {
            mLeft = new Dictionary<int, List<ColorInsideLineTextRegion>>();
            mRight = new Dictionary<int, List<ColorInsideLineTextRegion>>();
        }

        Dictionary<int, List<ColorInsideLineTextRegion>> mLeft;
        Dictionary<int, List<ColorInsideLineTextRegion>> mRight;
    }

    /// <summary>
    /// Four independent region lists, exposed through read-only properties; the lists themselves
    /// can still be changed.
    /// </summary>
    public class MergeRegions
    {
        public List<ColorTextRegion> Src
        {
            get { return mSrc; }
        }

        public List<ColorTextRegion> Base
        {
            get { return mBase; }
        }

        public List<ColorTextRegion> Dst
        {
            get { return mDst; }
        }

        public List<ColorTextRegion> Result
        {
            get { return mResult; }
        }

        public MergeRegions()
        {
            mSrc = new List<ColorTextRegion>();
            mBase = new List<ColorTextRegion>();
            mDst = new List<ColorTextRegion>();
            mResult = new List<ColorTextRegion>();
        }

        List<ColorTextRegion> mSrc;
        List<ColorTextRegion> mBase;
        List<ColorTextRegion> mDst;
        List<ColorTextRegion> mResult;
    }

    /// <summary>
    /// Same layout as MergeRegions, but each name holds per-line column highlights in a dictionary
    /// keyed by line.
    /// </summary>
    public class MergeInsideLineRegions
    {
        public Dictionary<int, List<ColorInsideLineTextRegion>> Src
        {
            get { return mSrc; }
        }

        public Dictionary<int, List<ColorInsideLineTextRegion>> Base
        {
            get { return mBase; }
        }

        public Dictionary<int, List<ColorInsideLineTextRegion>> Dst
        {
            get { return mDst; }
        }

        public Dictionary<int, List<ColorInsideLineTextRegion>> Result
        {
            get { return mResult; }
        }

        public MergeInsideLineRegions()
        {
            mSrc = new Dictionary<int, List<ColorInsideLineTextRegion>>();
            mBase = new Dictionary<int, List<ColorInsideLineTextRegion>>();
            mDst = new Dictionary<int, List<ColorInsideLineTextRegion>>();
            mResult = new Dictionary<int, List<ColorInsideLineTextRegion>>();
        }

        Dictionary<int, List<ColorInsideLineTextRegion>> mSrc;
        Dictionary<int, List<ColorInsideLineTextRegion>> mBase;
        Dictionary<int, List<ColorInsideLineTextRegion>> mDst;
        Dictionary<int, List<ColorInsideLineTextRegion>> mResult;
    }

    /// <summary>
    /// Two DiffRegions pairs, each with its own Left and Right lists.
    /// </summary>
    public class SplitterRegions
    {
        public DiffRegions SrcBase
        {
            get { return mSrcBase; }
        }

        public DiffRegions BaseDst
        {
            get { return mBaseDst; }
        }

        public SplitterRegions()
        {
            mSrcBase = new DiffRegions();
            mBaseDst = new DiffRegions();
        }

        DiffRegions mSrcBase;
        DiffRegions mBaseDst;
    }

    public static class TextRegionChecker
    {
        /// <summary>
        /// A view with no visible lines shows nothing, whatever the line bounds say.
        /// </summary>
        public static bool IsRegionVisible(
            TextRegion textRegion,
            int visibleLinesCount,
            int firstVisibleLine,
            int lastVisibleLine)
        {
            if (visibleLinesCount == 0)
                return false;

            return IsRegionVisible(
                textRegion, firstVisibleLine, lastVisibleLine);
        }

        public static bool IsRegionVisible(
            TextRegion region,
            int firstVisibleLine,
            int lastVisibleLine)
        {
            if (region.InitialLine < firstVisibleLine &&
                region.EndLine <= firstVisibleLine)
                return false;

            if (region.InitialLine > lastVisibleLine &&
                region.EndLine > lastVisibleLine)
                return false;

            return true;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool IsLineVisible(
            int line,
            int firstVisibleLine,
            int lastVisibleLine)
        {
            if (line < firstVisibleLine)
                return false;

            if (line > lastVisibleLine)
                return false;

            return true;
        }

        /// <summary>
        /// Decides whether a block drawn across the left and right boxes is visible, where each box
        /// has its own visible line range. The block is shown as soon as any of the tests below
        /// holds.
        /// </summary>
        public static bool IsDifferenceRegionVisible(
            TextRegion leftRegion, TextRegion rightRegion,
            int leftFirstVisibleLine, int leftLastVisibleLine,
            int rightFirstVisibleLine, int rightLastVisibleLine)
        {
            if ((leftRegion.InitialLine == 0 && leftFirstVisibleLine == 0) ||
                (rightRegion.InitialLine == 0 && rightFirstVisibleLine == 0))
                return true;

            //InitialLine is visible on either box
            if (leftRegion.InitialLine >= leftFirstVisibleLine &&
                leftRegion.InitialLine <= leftLastVisibleLine)
                return true;

            if (rightRegion.InitialLine >= rightFirstVisibleLine &&
               rightRegion.InitialLine <= rightLastVisibleLine)
                return true;

            //EndLine is visible on either box
            if (leftRegion.EndLine >= leftFirstVisibleLine &&
                leftRegion.EndLine <= leftLastVisibleLine)
                return true;

            if (rightRegion.EndLine >= rightFirstVisibleLine &&
               rightRegion.EndLine <= rightLastVisibleLine)
                return true;

            //is an intersection line
            if (leftRegion.InitialLine <= leftFirstVisibleLine &&
               leftRegion.EndLine >= leftFirstVisibleLine)
                return true;

            if (rightRegion.InitialLine <= rightFirstVisibleLine &&
                rightRegion.EndLine >= rightLastVisibleLine)
                return true;

            //the diff is over the visibility region of both boxes
            if (leftRegion.EndLine <= leftFirstVisibleLine &&
                rightRegion.InitialLine >= rightLastVisibleLine ||
               (leftRegion.InitialLine >= leftLastVisibleLine &&
               rightRegion.EndLine <= rightFirstVisibleLine))
                return true;

            return false;
        }
    }
}
