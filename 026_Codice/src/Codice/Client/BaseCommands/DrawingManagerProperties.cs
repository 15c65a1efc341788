/*
 * Holds layout measurements for a drawing as mutable values. Each is an int or float, read and
 * written through a property that maps one-to-one onto a protected field with a preset default. No
 * property computes from another or checks its input: a setter stores whatever it is given,
 * including zero or negatives, and a getter returns it unchanged. Because the fields are
 * protected, a subclass can change defaults by assigning fields directly, bypassing the
 * properties. The one static member is shared across all instances, apart from the per-instance
 * settings.
 */
namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Instances are independent: changing one object's values leaves other objects untouched,
    /// except for the static member at the end.
    /// </summary>
    public class DrawingManagerProperties
    {
        #region Properties

        /// <summary>
        /// Every property below follows the same pattern of a plain get and set over its matching
        /// field, so renaming a field means updating only its paired property.
        /// </summary>
        public int LabelContainerWidth
        {
            get { return mLabelContainerWidth; }
            set { mLabelContainerWidth = value; }
        }

        public int LabelContainerHeight
        {
            get { return mLabelContainerHeight; }
            set { mLabelContainerHeight = value; }
        }

        public int SubBranchOffset
        {
            get { return mSubBranchOffset; }
            set { mSubBranchOffset = value; }
        }

        public int LeftMargin
        {
            get { return mLeftMargin; }
            set { mLeftMargin = value; }
        }

        public int ChildBranchOffset
        {
            get { return mChildBranchOffset; }
            set { mChildBranchOffset = value; }
        }

        public int ParentLinkStartOffsetX
        {
            get { return mParentLinkStartOffsetX; }
            set { mParentLinkStartOffsetX = value; }
        }

        public int ParentLinkEndOffsetX
        {
            get { return mParentLinkEndOffsetX; }
            set { mParentLinkEndOffsetX = value; }
        }

        public int ParentLinkStartOffsetY
        {
            get { return mParentLinkStartOffsetY; }
            set { mParentLinkStartOffsetY = value; }
        }

        public int ParentLinkEndOffsetY
        {
            get { return mParentLinkEndOffsetY; }
            set { mParentLinkEndOffsetY = value; }
        }

        public int LabelsTop
        {
            get { return mLabelsTop; }
            set { mLabelsTop = value; }
        }

        public int LabelsHeight
        {
            get { return mLabelsHeight; }
            set { mLabelsHeight = value; }
        }

        /// <summary>
        /// Stored as an int, unlike LinkTension and CurveFactor, so a fractional ratio cannot be
        /// held here; the default is 4.
        /// </summary>
        public int LinkPointRatio
        {
            get { return mLinkPointRatio; }
            set { mLinkPointRatio = value; }
        }

        public int BranchesTop
        {
            get { return mBranchesTop; }
            set { mBranchesTop = value; }
        }

        public int DatesTop
        {
            get { return mDatesTop; }
            set { mDatesTop = value; }
        }

        public int DateHeaderHeight
        {
            get { return mDateHeaderHeight; }
            set { mDateHeaderHeight = value; }
        }

        public int BranchEndOffsetX
        {
            get { return mBranchEndOffsetX; }
            set { mBranchEndOffsetX = value; }
        }

        public int SubBranchHeight
        {
            get { return mSubBranchHeight; }
            set { mSubBranchHeight = value; }
        }

        public int BranchHeight
        {
            get { return mBranchHeight; }
            set { mBranchHeight = value; }
        }

        public int ChangesetHeight
        {
            get { return mChangesetHeight; }
            set { mChangesetHeight = value; }
        }

        public int ChangesetWidth
        {
            get { return mChangesetWidth; }
            set { mChangesetWidth = value; }
        }

        public int ChangesetDrawingWidth
        {
            get { return mChangesetDrawingWidth; }
            set { mChangesetDrawingWidth = value; }
        }

        public int ChangesetDrawingHeight
        {
            get { return mChangesetDrawingHeight; }
            set { mChangesetDrawingHeight = value; }
        }

        public int ChangesetOffsetX
        {
            get { return mChangesetOffsetX; }
            set { mChangesetOffsetX = value; }
        }

        public int ChangesetOffsetY
        {
            get { return mChangesetOffsetY; }
            set { mChangesetOffsetY = value; }
        }

        public int LinkStartOffsetX
        {
            get { return mLinkStartOffsetX; }
            set { mLinkStartOffsetX = value; }
        }

        public int LinkEndOffsetX
        {
            get { return mLinkEndOffsetX; }
            set { mLinkEndOffsetX = value; }
        }

        public int LinkStartOffsetY
        {
            get { return mLinkStartOffsetY; }
            set { mLinkStartOffsetY = value; }
        }

        public int LinkEndOffsetY
        {
            get { return mLinkEndOffsetY; }
            set { mLinkEndOffsetY = value; }
        }

        /// <summary>
        /// Float property with default 0.5; nothing in this class clamps it to a range.
        /// </summary>
        public float LinkTension
        {
            get { return mLinkTension; }
            set { mLinkTension = value; }
        }

        public float CurveFactor
        {
            get { return mCurveFactor; }
            set { mCurveFactor = value; }
        }

        /// <summary>
        /// Setting the zoom only stores the value, and no other measurement is rescaled here. For
        /// example, ChangesetWidth still returns 70 after CurrentZoom is set to 2.0, so any zoomed
        /// size has to be computed by the caller.
        /// </summary>
        public float CurrentZoom
        {
            get { return mCurrentZoom; }
            set { mCurrentZoom = value; }
        }

        /// <summary>
        /// Int with default 100; as with LinkPointRatio, no arithmetic uses it inside this class.
        /// </summary>
        public int RatioY
        {
            get { return mRatioY; }
            set { mRatioY = value; }
        }

        /// <summary>
        /// Its default (-50) is the only negative default in the class, and the setter accepts any
        /// sign.
        /// </summary>
        public int BranchCaptionOffsetY
        {
            get { return mBranchCaptionOffsetY; }
            set { mBranchCaptionOffsetY = value; }
        }

        public int BranchCaptionOffsetX
        {
            get { return mBranchCaptionOffsetX; }
            set { mBranchCaptionOffsetX = value; }
        }

        public int LabelCaptionOffsetY
        {
            get { return mLabelCaptionOffsetY; }
            set { mLabelCaptionOffsetY = value; }
        }

        public int LabelCaptionOffsetX
        {
            get { return mLabelCaptionOffsetX; }
            set { mLabelCaptionOffsetX = value; }
        }

        public int LabelCaptionHeight
        {
            get { return mLabelCaptionHeight; }
            set { mLabelCaptionHeight = value; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Field initializers run before the empty constructor body, so every new instance starts
        /// from these values. They are the only place defaults are set.
        /// </summary>
        protected int mBranchesTop = 110;
        protected int mDatesTop = 8;
        protected int mDateHeaderHeight = 30;
        protected int mBranchEndOffsetX = 15;
        protected int mBranchHeight = 24;
        protected int mSubBranchHeight = 40;
        protected int mChangesetHeight = 28;
        /// <summary>
        /// ChangesetWidth (70) and ChangesetDrawingWidth (34) are separate fields, as are
        /// ChangesetHeight (28) and ChangesetDrawingHeight (24). Setting one of a pair leaves the
        /// other unchanged.
        /// </summary>
        protected int mChangesetWidth = 70;
        protected int mChangesetDrawingWidth = 34;
        protected int mChangesetDrawingHeight = 24;
        protected int mChangesetOffsetY = 0;
        protected int mChangesetOffsetX = 12;
        protected int mLabelContainerWidth = 64;
        protected int mLabelContainerHeight = 64;
        protected int mLinkStartOffsetX = 60;
        protected int mLinkEndOffsetX = 70;
        protected int mLinkStartOffsetY = 15;
        protected int mLinkEndOffsetY = 15;
        protected int mLinkPointRatio = 4;
        /// <summary>
        /// One of three float fields, together with mCurveFactor and mCurrentZoom; all other fields
        /// are ints.
        /// </summary>
        protected float mLinkTension = 0.5f;
        protected int mParentLinkStartOffsetX = 12;
        protected int mParentLinkEndOffsetX = 30;
        protected int mParentLinkStartOffsetY = 30;
        protected int mParentLinkEndOffsetY = 0;
        protected float mCurveFactor = 0.85f;
        protected float mCurrentZoom = 1.0f;
        protected int mRatioY = 100;
        protected int mBranchCaptionOffsetY = -50;
        protected int mBranchCaptionOffsetX = 5;
        /// <summary>
        /// With defaults, LabelsTop (85) sits 25 below BranchesTop (110). Changing either one does
        /// not move the other, so any spacing between them is kept only by whoever sets them.
        /// </summary>
        protected int mLabelsTop = 85;
        protected int mLabelsHeight = 5;
        protected int mLabelCaptionOffsetY = 25;
        protected int mLabelCaptionOffsetX = 4;
        protected int mLabelCaptionHeight = 18;
        protected int mChildBranchOffset = 10;
        protected int mSubBranchOffset = 5;
        protected int mLeftMargin = 3;
        #endregion

        #region Constructors
        /// <summary>
        /// Empty body: all state comes from the field initializers, so callers adjust values
        /// through the properties after construction.
        /// </summary>
        public DrawingManagerProperties()
        {
        }
        #endregion

        /// <summary>
        /// Public, static and not readonly, so any code can change it at runtime. A change applies
        /// at once to every caller and instance, unlike the per-instance properties above.
        /// </summary>
        public static int MAX_LABELS_PER_CHANGESET = 3;
    }
}
