/*
 * Wraps one incoming change shown as a leaf row: either a mount plus a Difference, or a file
 * conflict. The path, revision and mount accessors answer from the conflict when there is one, and
 * otherwise from the difference, resolving paths through the mount. Checked state lives in a
 * shared CheckedStateManager keyed by this change's path text and category. Real toggles are
 * reported to the parent category so its cached count stays right, so SetCategory must be called
 * before the category type, checked state or parent is used.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.GameUI;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

using GluonFileConflict = Codice.Client.GameUI.GluonFileConflict;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangeInfo : ICheckablePlasticTreeNode, IPlasticTreeNode
    {
        public IncomingChangeCategory.Type CategoryType { get { return mCategory.CategoryType; } }
        public GluonFileConflict Conflict { get { return mFileConflict; } }
        public Difference Difference { get { return mDifference; } }

        public IncomingChangeInfo(
            MountPointWithPath mount,
            Difference difference,
            CheckedStateManager checkedStateManager)
        {
            mMount = mount;
            mDifference = difference;
            mCheckedStateManager = checkedStateManager;
        }

        /// <summary>
        /// mMount and mDifference stay null here; the path, revision and mount accessors read from
        /// the conflict instead.
        /// </summary>
        public IncomingChangeInfo(
            GluonFileConflict conflict,
            CheckedStateManager checkedStateManager)
        {
            mFileConflict = conflict;
            mCheckedStateManager = checkedStateManager;
        }

        public void SetCategory(IncomingChangeCategory category)
        {
            mCategory = category;
        }

        public string GetColumnText(string columnName)
        {
            // Matches the column by its localized header text; an unknown column gives an empty
            // string.
            if (columnName == PlasticLocalization
                .GetString(PlasticLocalization.Name.PathColumn))
                return GetPathString();

            if (columnName == PlasticLocalization
                .GetString(PlasticLocalization.Name.LastEditedByColumn))
                return GetLastEditedBy();

            if (columnName == PlasticLocalization
                .GetString(PlasticLocalization.Name.SizeColumn))
                return GetSizeString();

            if (columnName == PlasticLocalization
                .GetString(PlasticLocalization.Name.DateModifiedColumn))
                return GetDateModifiedString();

            if (columnName == PlasticLocalization
                .GetString(PlasticLocalization.Name.CommentColumn))
                return GetComment();

            return string.Empty;
        }

        public bool IsXLink()
        {
            return mDifference is DiffXlinkChanged;
        }

        public MountPointWithPath GetMount()
        {
            // A conflict carries its own mount; otherwise the one passed to the constructor is
            // used.
            if (mFileConflict != null)
                return mFileConflict.Mount;

            return mMount;
        }

        public RevisionInfo GetBaseRevision()
        {
            if (mFileConflict != null)
                return mFileConflict.Base;

            return mDifference.Base;
        }

        public RevisionInfo GetRevision()
        {
            if (mFileConflict != null)
                return mFileConflict.Source;

            return mDifference.RevInfo;
        }

        public string GetPath()
        {
            if (mFileConflict != null)
                return mFileConflict.CmPath;

            return mMount.GetFullCmPath(mDifference.Path);
        }

        public string GetMoveSrcPath()
        {
            // Conflicts and changes that are not moves have no source path and return null.
            if (mFileConflict != null)
                return null;

            if (mDifference is DiffMoved)
            {
                DiffMoved diffMoved = (DiffMoved)mDifference;
                return mMount.GetFullCmPath(diffMoved.SrcPath);
            }

            return null;
        }

        public string GetPathString()
        {
            if (mFileConflict != null)
                return mFileConflict.CmPath;
            
            if (mDifference is DiffMoved)
            {
                DiffMoved diffMoved = (DiffMoved)mDifference;
                // A move shows its source and destination full paths joined by the localized
                // from-to text.
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.FromTo,
                    mMount.GetFullCmPath(diffMoved.SrcPath),
                    mMount.GetFullCmPath(diffMoved.DstPath));
            }

            return mMount.GetFullCmPath(mDifference.Path);
        }

        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            // The result, including null for changes that are not moves, is cached until
            // ResetMovedColors clears the flag.
            if (mMovedColorsCalculated)
                return mMovedColors;

            if (!(mDifference is DiffMoved))
            {
                mMovedColorsCalculated = true;
                return null;
            }

            DiffMoved diffMoved = (DiffMoved)mDifference;

            // Formatting the from-to text with two empty paths leaves only the text that
            // GetPathString places between the two paths.
            string separator = PlasticLocalization.GetString(
                PlasticLocalization.Name.FromTo,
                string.Empty, string.Empty);

            mMovedColors = DiffsForMovedCalculator.CalculateContiguousDiffsForMoved(
                mMount.GetFullCmPath(diffMoved.SrcPath),
                mMount.GetFullCmPath(diffMoved.DstPath),
                separator);

            mMovedColorsCalculated = true;
            return mMovedColors;
        }

        public void ResetMovedColors()
        {
            mMovedColorsCalculated = false;
        }

        public string GetLastEditedBy()
        {
            // A name set through SetLastEditedBy takes priority; otherwise the revision owner is
            // used, or an empty string when the revision or its owner is missing.
            if (!string.IsNullOrEmpty(mLastEditedBy))
                return mLastEditedBy;

            RevisionInfo revInfo = GetRevision();

            return (revInfo != null && revInfo.Owner != null) ?
                revInfo.Owner.Data : string.Empty;
        }

        public string GetComment()
        {
            return mComment;
        }

        public long GetSize()
        {
            // A missing revision counts as size 0.
            return GetRevision() == null ?
                0 : GetRevision().Size;
        }

        public string GetSizeString()
        {
            // Directories show no size; conflicts have no difference, so they always get a
            // formatted size.
            if (mDifference != null && mDifference.IsDirectory)
                return string.Empty;

            return Codice.Client.BaseCommands.BaseServices.GetFileSizeStr(GetSize());
        }

        public DateTime GetModifiedDate()
        {
            // A missing revision gives DateTime.MinValue, the earliest possible date.
            return GetRevision() == null ?
                DateTime.MinValue : GetRevision().LocalTimeStamp;
        }

        public string GetDateModifiedString()
        {
            // Shows the relative time followed by the full date in parentheses.
            return string.Format(
                "{0} ({1})",
                Codice.Client.Common.Time.GetTimeAgoString(GetModifiedDate()),
                GetModifiedDate());
        }

        internal void SetLastEditedBy(string lastEditedBy)
        {
            mLastEditedBy = lastEditedBy;
        }

        internal void SetComment(string comment)
        {
            mComment = comment;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mCategory;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return null;
        }

        void ICheckablePlasticTreeNode.UpdateCheckedState(bool isChecked)
        {
            // The category count moves only when the manager stored a new value, so setting the
            // same state again is not counted twice.
            if (!mCheckedStateManager.Update(this, isChecked))
                return;

            mCategory.UpdateCheckedElementsCount(isChecked);
        }

        bool ICheckablePlasticTreeNode.IsChecked()
        {
            // Asking for the state of a change not seen before stores it as checked.
            return mCheckedStateManager.GetCheckedValue(this);
        }

        List<ColorInsideLineTextRegion> mMovedColors;
        bool mMovedColorsCalculated = false;

        /// <summary>
        /// volatile, so a value written on one thread is seen by readers on other threads without
        /// locks.
        /// </summary>
        volatile string mLastEditedBy;
        volatile string mComment;

        IncomingChangeCategory mCategory;

        readonly CheckedStateManager mCheckedStateManager;
        readonly GluonFileConflict mFileConflict;
        readonly MountPointWithPath mMount;
        readonly Difference mDifference;
    }
}
