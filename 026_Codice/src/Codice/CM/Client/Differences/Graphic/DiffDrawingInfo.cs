/*
 * Bundles what a diff view draws: the line mapping, the diff regions and the inside-line regions,
 * plus move, icon and semantic-diff data. The constructor keeps the given mapping and regions as
 * originals and clones them into the working copies. Mapping and DiffRegions expose those copies
 * and let callers replace them.
 */
using Codice.CM.Client.Differences.Merge;

namespace Codice.CM.Client.Differences.Graphic
{
    public class DiffDrawingInfo
    {
        public VirtualLinesMapping Mapping { get { return mCollapsedMapping; } set { mCollapsedMapping = value; } }
        public DiffRegions DiffRegions { get { return mCollapsedDiffRegions; } set { mCollapsedDiffRegions = value; } }
        public DiffInsideLineRegions InsideLineRegions { get { return mInsideLineRegions; } }

        /// <summary>
        /// Setting OriginalMapping does not refresh the working copy that was made at construction.
        /// </summary>
        public VirtualLinesMapping OriginalMapping { get { return mMapping; } set { mMapping = value; } }
        public DiffRegions OriginalDiffRegions { get { return mDiffRegions; } }

        public bool HasDifferences {
            // Checks the original regions, so replacing the working copies does not change the
            // answer.
            get { return mDiffRegions.Left.Count > 0 || mDiffRegions.Right.Count > 0; }
        }

        public bool IsSemanticDiff;

        public MoveDrawingInfo MoveInfo;

        public object DiffIcons;
        public DiffIconsData DiffIconsData;

        public DiffDrawingInfo(
            VirtualLinesMapping mapping,
            DiffRegions diffRegions,
            DiffInsideLineRegions insideLineRegions)
        {
            mMapping = mapping;
            mDiffRegions = diffRegions;
            mInsideLineRegions = insideLineRegions;

            // The working copies start as clones, so Mapping and OriginalMapping are distinct
            // objects from the start.
            mCollapsedMapping = VirtualLinesMapping.Clone(mapping);
            mCollapsedDiffRegions = DiffRegions.Clone(diffRegions);

            MoveInfo = new MoveDrawingInfo();
        }

        VirtualLinesMapping mCollapsedMapping;
        DiffRegions mCollapsedDiffRegions;

        VirtualLinesMapping mMapping;
        DiffRegions mDiffRegions;
        DiffInsideLineRegions mInsideLineRegions;

    }
}
