/*
 * Represents one leaf row of the merge view tree. The row is built from a plain difference, a file
 * conflict, or a directory conflict with an optional xlink, together with flags for incoming and
 * cherry-pick merges. The revision, base, path and difference accessors try the directory conflict
 * first, then the file conflict, then the plain difference, so the constructor that was used
 * decides where every value comes from. Checked state lives in a shared
 * MergeViewCheckedStateManager, and changes to it are reported to the parent category, which must
 * be assigned through SetParent before any checking happens. Column text used for display and
 * filtering is chosen by matching localized column names.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Client.Differences.Graphic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangeInfo :
        ICheckablePlasticTreeNode,
        Filter.IFilterableRow
    {
        public MergeChangesCategory.Type CategoryType { get { return mCategoryType; } }

        public DirectoryConflict DirectoryConflict { get { return mDirectoryConflict; } }
        public FileConflict FileConflict { get { return mFileConflict; } }
        public ClientWritableXlinkConflict Xlink { get { return mXlink; } }

        /// <summary>
        /// Plain-difference row: mFileConflict and mDirectoryConflict stay null, so every accessor
        /// falls through to mDifference; mResolutionString stays null until SetResolutionString is
        /// called.
        /// </summary>
        public MergeChangeInfo(
            MountPointWithPath mount,
            Difference difference,
            MergeChangesCategory.Type categoryType,
            bool isIncomingMerge,
            bool isCherrypickMerge,
            MergeViewCheckedStateManager checkedStateManager)
        {
            mMount = mount;
            mDifference = difference;
            mCategoryType = categoryType;
            mIsIncomingMerge = isIncomingMerge;
            mIsCherrypickMerge = isCherrypickMerge;
            mCheckedStateManager = checkedStateManager;
        }

        /// <summary>
        /// Like the plain-difference constructor but also keeps a merge warning, which GetRemarks
        /// only reads for the DiscardedConflicts category.
        /// </summary>
        public MergeChangeInfo(
            MountPointWithPath mount,
            Difference difference,
            MergeWarningMessage mergeWarningMessage,
            MergeChangesCategory.Type categoryType,
            bool isIncomingMerge,
            bool isCherrypickMerge,
            MergeViewCheckedStateManager checkedStateManager)
        {
            mMount = mount;
            mDifference = difference;
            mMergeWarningMessage = mergeWarningMessage;
            mCategoryType = categoryType;
            mIsIncomingMerge = isIncomingMerge;
            mIsCherrypickMerge = isCherrypickMerge;
            mCheckedStateManager = checkedStateManager;
        }

        /// <summary>
        /// File-conflict row: mDifference stays null, so accessors must take the file-conflict
        /// branch, and GetMovedColors and GetMoveSrcPath return null because a null mDifference is
        /// never a DiffMoved.
        /// </summary>
        public MergeChangeInfo(
            MountPointWithPath mount,
            FileConflict conflict,
            MergeChangesCategory.Type categoryType,
            bool isIncomingMerge,
            bool isCherrypickMerge,
            MergeViewCheckedStateManager checkedStateManager)
        {
            mMount = mount;
            mFileConflict = conflict;
            mCategoryType = categoryType;
            mIsIncomingMerge = isIncomingMerge;
            mIsCherrypickMerge = isCherrypickMerge;
            mCheckedStateManager = checkedStateManager;
        }

        /// <summary>
        /// Directory-conflict row: the resolution string fills the resolution method column from
        /// the start, and xlink is exposed through the Xlink property.
        /// </summary>
        public MergeChangeInfo(
            MountPointWithPath mount,
            DirectoryConflict conflict,
            ClientWritableXlinkConflict xlink,
            string resolutionString,
            MergeChangesCategory.Type categoryType,
            bool isIncomingMerge,
            bool isCherrypickMerge,
            MergeViewCheckedStateManager checkedStateManager)
        {
            mMount = mount;
            mDirectoryConflict = conflict;
            mXlink = xlink;
            mResolutionString = resolutionString;
            mCategoryType = categoryType;
            mIsIncomingMerge = isIncomingMerge;
            mIsCherrypickMerge = isCherrypickMerge;
            mCheckedStateManager = checkedStateManager;
        }

        /// <summary>
        /// A change is always a leaf; GetChildren returns null rather than an empty list, so
        /// callers should check the count before enumerating.
        /// </summary>
        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParent;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return null;
        }

        void ICheckablePlasticTreeNode.UpdateCheckedState(bool isChecked)
        {
            // The parent's cached count is adjusted only when the manager's Update returns true;
            // mParent must already be set by SetParent, or the call on it throws.
            if (!mCheckedStateManager.Update(this, isChecked))
                return;

            mParent.UpdateCheckedElementsCount(isChecked);
        }

        bool ICheckablePlasticTreeNode.IsChecked()
        {
            return mCheckedStateManager.GetCheckedValue(this);
        }

        string Filter.IFilterableRow.GetColumnText(string columnName)
        {
            return GetColumnText(columnName);
        }

        /// <summary>
        /// Keys are compared with the localized header texts, so callers must pass the displayed
        /// column name; any unrecognized name yields an empty string.
        /// </summary>
        public string GetColumnText(string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
                return GetPathString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
                return GetSizeString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.AuthorColumn))
                return GetAuthorString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DetailsColumn))
                return GetDetailsString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ResolutionMethodColumn))
                return GetResolutionString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
                return GetDateString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
                return GetComment();

            return string.Empty;
        }

        public bool IsXLink()
        {
            // Goes through GetDifference, so a conflict's source difference is checked too, not
            // only a plain difference.
            return GetDifference() is DiffXlinkChanged;
        }

        public MountPointWithPath GetMount()
        {
            return mMount;
        }

        /// <summary>
        /// The same precedence applies to GetRevision, GetPath and GetDifference: directory
        /// conflict source diff, then file conflict, then the plain difference.
        /// </summary>
        public RevisionInfo GetBaseRevision()
        {
            if (mDirectoryConflict != null)
                return mDirectoryConflict.SrcDiff.Base;

            if (mFileConflict != null)
                return mFileConflict.Base;

            return mDifference.Base;
        }

        public RevisionInfo GetRevision()
        {
            if (mDirectoryConflict != null)
                return mDirectoryConflict.SrcDiff.RevInfo;

            if (mFileConflict != null)
                return mFileConflict.Src.RevInfo;

            return mDifference.RevInfo;
        }

        public string GetPath()
        {
            if (mDirectoryConflict != null)
                return mMount.GetFullCmPath(mDirectoryConflict.SrcDiff.Path);

            if (mFileConflict != null)
                return mMount.GetFullCmPath(mFileConflict.Src.Path);

            return mMount.GetFullCmPath(mDifference.Path);
        }

        /// <summary>
        /// Only a plain DiffMoved has a separate source path; conflicts and every other difference
        /// type return null.
        /// </summary>
        public string GetMoveSrcPath()
        {
            if (mDirectoryConflict != null)
                return null;

            if (mFileConflict != null)
                return null;

            if (mDifference is DiffMoved)
            {
                DiffMoved moved = (DiffMoved)mDifference;
                return mMount.GetFullCmPath(moved.SrcPath);
            }

            return null;
        }

        /// <summary>
        /// Differs from GetPath only for moves, where both full paths are put into the localized
        /// FromTo template instead of returning a single path.
        /// </summary>
        public string GetPathString()
        {
            if (mDirectoryConflict != null)
                return mMount.GetFullCmPath(mDirectoryConflict.SrcDiff.Path);

            if (mFileConflict != null)
                return mMount.GetFullCmPath(mFileConflict.Src.Path);

            if (mDifference is DiffMoved)
            {
                DiffMoved moved = (DiffMoved)mDifference;

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.FromTo,
                    mMount.GetFullCmPath(moved.SrcPath),
                    mMount.GetFullCmPath(moved.DstPath));
            }

            return mMount.GetFullCmPath(mDifference.Path);
        }

        /// <summary>
        /// Lazily cached: the flag records that the work ran even when the result is null for
        /// non-moved rows, so later calls return at once. The splitter is the FromTo template with
        /// empty arguments, which leaves only its connecting text; this is the same template
        /// GetPathString fills with the two paths.
        /// </summary>
        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            if (mMovedColorsCalculated)
                return mMovedColors;

            if (!(mDifference is DiffMoved))
            {
                mMovedColorsCalculated = true;
                return null;
            }

            DiffMoved moved = (DiffMoved)mDifference;
            string fromToSplitter = PlasticLocalization.GetString(
                PlasticLocalization.Name.FromTo, string.Empty, string.Empty);

            mMovedColors = DiffsForMovedCalculator.CalculateContiguousDiffsForMoved(
                mMount.GetFullCmPath(moved.SrcPath),
                mMount.GetFullCmPath(moved.DstPath),
                fromToSplitter);

            mMovedColorsCalculated = true;
            return mMovedColors;
        }

        /// <summary>
        /// Clears only the flag; the old list stays until the next GetMovedColors call recomputes
        /// and replaces it.
        /// </summary>
        public void ResetMovedColors()
        {
            mMovedColorsCalculated = false;
        }

        /// <summary>
        /// A null or empty author set through SetAuthor falls through to the revision owner; the
        /// result is empty when there is no revision or no owner.
        /// </summary>
        public string GetAuthorString()
        {
            if (!string.IsNullOrEmpty(mAuthor))
                return mAuthor;

            RevisionInfo revisionInfo = GetRevision();

            return revisionInfo == null || revisionInfo.Owner == null
                ? string.Empty : revisionInfo.Owner.Data;
        }

        public string GetComment()
        {
            return mComment;
        }

        /// <summary>
        /// Rows without a revision report size 0, which is the value the comparer sorts by for the
        /// size column.
        /// </summary>
        public long GetSize()
        {
            RevisionInfo revisionInfo = GetRevision();
            return revisionInfo == null ? 0 : revisionInfo.Size;
        }

        public string GetSizeString()
        {
            return MergeViewTexts.GetSizeText(GetRevision());
        }

        public void SetAuthor(string author)
        {
            mAuthor = author;
        }

        /// <summary>
        /// The comment is kept in formatted form, so GetComment returns the formatted text; it is
        /// null until this is called.
        /// </summary>
        public void SetComment(string comment)
        {
            mComment = CommentFormatter.GetFormattedComment(comment);
        }

        /// <summary>
        /// Remarks depend on the category type given at construction, not on the category later set
        /// as parent.
        /// </summary>
        public string GetDetailsString()
        {
            return GetRemarks(
                mCategoryType, mIsIncomingMerge, GetPath(), mDirectoryConflict, mIsCherrypickMerge, mMergeWarningMessage);
        }

        public string GetResolutionString()
        {
            return mResolutionString;
        }

        /// <summary>
        /// Produces text such as "&lt;time ago&gt; (&lt;date&gt;)", where the second part is
        /// DateTime.ToString in the current culture; rows without a revision give an empty string.
        /// </summary>
        public string GetDateString()
        {
            RevisionInfo revisionInfo = GetRevision();
            if (revisionInfo == null)
                return string.Empty;

            System.DateTime date = revisionInfo.LocalTimeStamp;

            return string.Format("{0} ({1})",
                Codice.Client.Common.Time.GetTimeAgoString(date),
                date.ToString());
        }

        public void SetResolutionString(string value)
        {
            mResolutionString = value;
        }

        internal void SetParent(MergeChangesCategory parent)
        {
            mParent = parent;
        }

        /// <summary>
        /// Maps each category to its remark text; only directory conflicts use the conflict itself,
        /// only Moved uses the path, only DiscardedConflicts uses the warning, and None falls
        /// through to an empty string.
        /// </summary>
        static string GetRemarks(
            MergeChangesCategory.Type parentCategoryType,
            bool isIncomingMerge,
            string path,
            DirectoryConflict directoryConflict,
            bool bIsCherrypickMerge,
            MergeWarningMessage mergeWarningMessage)
        {
            switch (parentCategoryType)
            {
                case MergeChangesCategory.Type.DirectoryConflicts:
                    return DirectoryConflictMessages.GetConflictName(directoryConflict, bIsCherrypickMerge);

                case MergeChangesCategory.Type.FileConflicts:
                    return MergeViewTexts.GetFileChangesInConflictRemark(isIncomingMerge);

                case MergeChangesCategory.Type.Changed:
                    return MergeViewTexts.GetChangesMadeInSourceOfMergeRemark(isIncomingMerge);

                case MergeChangesCategory.Type.FsProtectionChanged:
                    return MergeViewTexts.GetFilesystemPermissionsChangesToApplyRemark(isIncomingMerge);

                case MergeChangesCategory.Type.Moved:
                    return MergeViewTexts.GetMovesToApplyRemark(path, isIncomingMerge);

                case MergeChangesCategory.Type.Deleted:
                    return MergeViewTexts.GetDeletesToApplyRemark(isIncomingMerge);

                case MergeChangesCategory.Type.Added:
                    return MergeViewTexts.GetNewItemsToDownloadRemark(isIncomingMerge);

                case MergeChangesCategory.Type.DiscardedConflicts:
                    return MergeViewTexts.GetDiscardedConflictRemark(mergeWarningMessage);
            }

            return string.Empty;
        }

        Difference GetDifference()
        {
            if (mDirectoryConflict != null)
                return mDirectoryConflict.SrcDiff;

            if (mFileConflict != null)
                return mFileConflict.Src;

            return mDifference;
        }

        /// <summary>
        /// Cache for GetMovedColors; it is valid only while mMovedColorsCalculated is true.
        /// </summary>
        List<ColorInsideLineTextRegion> mMovedColors;
        bool mMovedColorsCalculated = false;
        string mResolutionString;

        /// <summary>
        /// Declared volatile, so a value written on one thread is seen by reads on another without
        /// locking.
        /// </summary>
        volatile string mAuthor;
        volatile string mComment;

        /// <summary>
        /// Set by the owning category's constructor through SetParent; null until then.
        /// </summary>
        MergeChangesCategory mParent;

        readonly MergeViewCheckedStateManager mCheckedStateManager;
        readonly MountPointWithPath mMount;
        readonly DirectoryConflict mDirectoryConflict;
        readonly FileConflict mFileConflict;
        readonly MergeWarningMessage mMergeWarningMessage;
        readonly Difference mDifference;
        readonly bool mIsIncomingMerge;
        readonly bool mIsCherrypickMerge;
        readonly MergeChangesCategory.Type mCategoryType;
        readonly ClientWritableXlinkConflict mXlink;
    }
}
