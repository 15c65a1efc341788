/*
 * Models vertical spans of a diff view as pixel positions and tells an optional listener when they
 * change. BaseDiffRegion stores the two positions and calls the registered IDiffChangesInvalidator
 * after a setter actually changes a value; RegionInsideLine adds a brush, and DiffRegion derives
 * positions from line numbers times a line height. Constructors write fields directly, so building
 * a region never triggers invalidation; only later setter calls do.
 */
using System.Drawing;

namespace Codice.CM.Client.Differences
{
    public class BaseDiffRegion
    {
        public interface IDiffChangesInvalidator
        {
            void InvalidateChanges();
        }

        protected int mInitialPosition;
        protected int mEndPosition;

        /// <summary>
        /// Optional; while null, changes are stored without any notification.
        /// </summary>
        protected IDiffChangesInvalidator mChangesInvalidator;

        public int InitialPosition
        {
            get { return mInitialPosition; }
            set 
            {
                // Assigning the current value returns early, so a no-op raises no invalidation.
                if (mInitialPosition == value)
                    return;

                mInitialPosition = value;
                InvalidateAfterChanges();
            }
        }

        public int EndPosition
        {
            get { return mEndPosition; }
            set 
            {
                if (mEndPosition == value)
                    return;

                mEndPosition = value;
                InvalidateAfterChanges();
            }
        }

        public void SetChangesInvalidator(
            IDiffChangesInvalidator invalidator)
        {
            mChangesInvalidator = invalidator;
        }

        protected void InvalidateAfterChanges()
        {
            if (mChangesInvalidator == null)
                return;

            mChangesInvalidator.InvalidateChanges();
        }
    }

    public class RegionInsideLine : BaseDiffRegion
    {
        protected Brush mBrush;

        public Brush RegionBrush
        {
            get { return mBrush; }
        }

        /// <summary>
        /// The arguments are stored as positions exactly as given, with no line-height scaling.
        /// </summary>
        public RegionInsideLine(
            int initialLine, int endLine,
            Brush b)
        {
            mInitialPosition = initialLine;
            mEndPosition = endLine;
            mBrush = b;
        }
    }

    public class DiffRegion : BaseDiffRegion
    {
        protected float mLineHeight;
        protected int mInitialLine;
        protected int mEndLine;
        protected bool mIsVisible = true;

        private bool mIsMovedDiff;

        public int InitialLine
        {
            get
            {
                return mInitialLine;
            }
            set
            {
                mInitialLine = value;
                mInitialPosition = (int)(mInitialLine * mLineHeight);
                InvalidateAfterChanges();
            }
        }

        public int EndLine
        {
            get
            {
                return mEndLine;
            }
            set
            {
                mEndLine = value;
                mEndPosition = (int)(mEndLine * mLineHeight);
                InvalidateAfterChanges();
            }
        }

        public int LineCount
        {
            get { return mEndLine - mInitialLine; }
        }

        public bool IsMoved
        {
            get { return mIsMovedDiff; }
            // Changing this flag raises no invalidation.
            set { mIsMovedDiff = value; }
        }

        public float LineHeight
        {
            get
            {
                return mLineHeight;
            }
            set
            {
                mLineHeight = value;
                // Goes through the base property setters, so up to two invalidations fire, one for
                // each position that actually changes.
                InitialPosition = (int)(mInitialLine * value);
                EndPosition = (int)(mEndLine * value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return mIsVisible;
            }

            set
            {
                if (mIsVisible == value)
                    return;

                mIsVisible = value;
                InvalidateAfterChanges();
            }
        }

        public DiffRegion(
            int initialLine, int endLine, float lineHeight)
            : this(initialLine, endLine, lineHeight, true)
        {
        }

        public DiffRegion(
            int initialLine, int endLine, float lineHeight, bool isVisible)
        {
            mInitialLine = initialLine;
            mEndLine = endLine;
            // Same truncating conversion as the line setters; no invalidator can be registered
            // yet, so nothing is notified.
            mInitialPosition = (int)(initialLine * lineHeight);
            mEndPosition = (int)(endLine * lineHeight);
            mLineHeight = lineHeight;
            mIsVisible = isVisible;
        }
    }
}
