/*
 * Describes one entry of a diff or code-review view: a path, left and right side data, an entry
 * type, and the mount and difference it came from. RepSpec and Mount read the left side only for
 * OnlyLeft entries and the right side otherwise. Either side may be the xlink subclass, which the
 * xlink checks detect by type. CodeReviewData finds its repository through its mount and yields
 * null when no mount is set.
 */
using Codice.Client.Commands;
using Codice.CM.Common.Merge;

namespace Codice.CM.Common
{
    public class DiffViewEntry
    {
        public string Path = null;
        public CodeReviewData Left;
        public CodeReviewData Right;
        public EnumCodeReviewEntryType Type;

        public MountPointWithPath MountPointWithPath;
        public Difference Difference;

        /// <summary>
        /// Both sides start as empty, non-null data objects, so RepSpec and Mount can read a side
        /// without a null check unless a caller later sets it to null.
        /// </summary>
        public DiffViewEntry()
        {
            Left = new CodeReviewData();
            Right = new CodeReviewData();
        }

        public RepositorySpec RepSpec
        {
            get { return (Type == EnumCodeReviewEntryType.OnlyLeft) ? Left.RepositorySpec : Right.RepositorySpec; }
        }

        public MountPoint Mount
        {
            get { return (Type == EnumCodeReviewEntryType.OnlyLeft) ? Left.Mount : Right.Mount; }
        }

        /// <summary>
        /// True only when both sides are xlink data; a type test on null is false, so a null side
        /// never counts as xlink.
        /// </summary>
        public bool IsXlinkChangedEntry()
        {
            return Left != null && Left is CodeReviewXlinkData &&
                Right != null && Right is CodeReviewXlinkData;
        }

        /// <summary>
        /// True as soon as either side is xlink data.
        /// </summary>
        public bool HasAnyXlinkEntry()
        {
            return (Left != null && Left is CodeReviewXlinkData) ||
                (Right != null && Right is CodeReviewXlinkData);
        }

        public bool IsSingleContributor()
        {
            return (Type == EnumCodeReviewEntryType.OnlyLeft) || (Type == EnumCodeReviewEntryType.OnlyRight);
        }
    }

    public class MovedCodeReviewEntry : DiffViewEntry
    {
        public string MovedFromPath = null;
    }

    public class CodeReviewData
    {
        public string Owner = null;
        public string RevSpec = null;

        /// <summary>
        /// Defaults to -1 until a caller sets a protection value.
        /// </summary>
        public int FsProtection = -1;

        public RevisionInfo Revision = null;
        public Codice.Client.Commands.MountPoint Mount = null;

        public bool bLocalData = false;
        public bool bEditable = false;
        public bool bIsPurged = false;

        /// <summary>
        /// Once SetAsMergeType is called the flag stays true, since nothing resets it.
        /// </summary>
        public bool IsMergeType { get { return mbIsMergeType; } }
        public void SetAsMergeType() { mbIsMergeType = true; }

        bool mbIsMergeType = false;

        public EnumRevisionType DataType;

        public RepositorySpec RepositorySpec
        {
            get
            {
                return (Mount == null) ? null : Mount.RepSpec;
            }
        }
    }

    public class CodeReviewXlinkData : CodeReviewData
    {
        public string XlinkData;
    }
}
