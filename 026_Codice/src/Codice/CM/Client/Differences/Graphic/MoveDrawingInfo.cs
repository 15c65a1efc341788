/*
 * Holds the data for drawing a diff with moved-text information: block regions, inside-line
 * regions and icons tied to a pair of left and right text fragments. XDiffIcon pairs an
 * XDiffContent with the left and right line it belongs to. XDiffIconsData carries the symbolic
 * names, extension and comparison method that go with those icons.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public class MoveDrawingInfo
    {
        public DiffRegions DiffRegions;
        public DiffRegions Regions;
        public DiffInsideLineRegions InsideLineRegions;
        public List<XDiffIcon> XDiffIcons;
        public XDiffIconsData XDiffIconsData;

        /// <summary>
        /// Creates every list and region holder up front so callers can add to them directly.
        /// XDiffIconsData is a struct, so it starts with null strings and the enum's zero value.
        /// </summary>
        public MoveDrawingInfo()
        {
            Regions = new DiffRegions();
            DiffRegions = new DiffRegions();
            InsideLineRegions = new DiffInsideLineRegions();
            XDiffIcons = new List<XDiffIcon>();
        }
    }

    public class XDiffIcon
    {
        XDiffContent mContentToDiff;
        int mLeftLine;
        int mRightLine;

        public XDiffContent ContentToDiff
        {
            get { return mContentToDiff; }
        }

        public int LeftLine
        {
            get { return mLeftLine; }
        }

        public int RightLine
        {
            get { return mRightLine; }
        }

        /// <summary>
        /// XDiffIcon and XDiffContent are set only through their constructors and expose read-only
        /// properties, so an instance does not change after creation.
        /// </summary>
        public XDiffIcon(
            XDiffContent contentToDiff, int leftLine, int rightLine)
        {
            mContentToDiff = contentToDiff;
            mLeftLine = leftLine;
            mRightLine = rightLine;
        }
    }

    public class XDiffContent
    {
        string mLeft;
        string mRight;

        public string Left
        {
            get { return mLeft; }
        }

        public string Right
        {
            get { return mRight; }
        }

        public XDiffContent(string left, string right)
        {
            mLeft = left;
            mRight = right;
        }
    }

    public struct XDiffIconsData
    {
        public string LeftSymbolicName;
        public string RightSymbolicName;
        public string Extension;
        public ComparisonMethodTypes ComparisonMethod;

        public XDiffIconsData(
            string leftSymbolicName, string rightSymbolicName,
            string extension, ComparisonMethodTypes comparisonMethod)
        {
            LeftSymbolicName = leftSymbolicName;
            RightSymbolicName = rightSymbolicName;
            Extension = extension;
            ComparisonMethod = comparisonMethod;
        }
    }
}
