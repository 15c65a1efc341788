/*
 * Leaf tree node with no children that wraps one diff and its mount. It works out display values
 * on first request (the path, moved-path colors, owner name, date and repository spec) and caches
 * them in fields. It also serves these values as column text for filtering.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common.Merge;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ClientDiffInfo : ITreeViewNode, IPlasticTreeNode, Filter.IFilterableRow
    {
        public DiffWithMount DiffWithMount { get { return mDiffWithMount; } }

        public string PathString { get { return mPathString; } }

        string mPathString;

        /// <summary>
        /// A separate flag is needed because null is a valid cached result for a diff that is not a
        /// move.
        /// </summary>
        bool mMovedColorsCalculated = false;
        List<ColorInsideLineTextRegion> mMovedColors;

        string mUserName;
        /// <summary>
        /// MinValue means the date has not been read yet.
        /// </summary>
        DateTime mDateModified = DateTime.MinValue;
        string mRepositorySpec;

        DiffWithMount mDiffWithMount;

        ChangeCategory mParent;

        public ClientDiffInfo(ChangeCategory parent, DiffWithMount diffWithMount)
        {
            mParent = parent;

            mDiffWithMount = diffWithMount;
        }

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

        public ITreeViewNode GetParent()
        {
            return mParent;
        }

        public int GetChildrenCount()
        {
            return 0;
        }

        public ITreeViewNode GetChild(int position)
        {
            return null;
        }

        public int GetChildPosition(ITreeViewNode child)
        {
            return 0;
        }

        /// <summary>
        /// Column names are compared with localized headers, so callers must pass names in the same
        /// UI language; an unknown column gives an empty string.
        /// </summary>
        string Filter.IFilterableRow.GetColumnText(string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
                return GetPathString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
                return GetUserName();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                // A diff without revision info has no date.
                if (mDiffWithMount.Difference.RevInfo == null)
                    return string.Empty;

                // Builds a format string from the configured date format, so yyyy-MM-dd gives
                // {0:yyyy-MM-dd}, then formats the local revision time with it.
                return string.Format(string.Format("{{0:{0}}}",
                    ClientConfig.Get().GetClientConfigData().FindOutputDateFormat),
                    GetLocalRevisionDateTime());
            }

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
                return GetRepositorySpec();

            return string.Empty;
        }

        public string GetPathString()
        {
            // An empty cached path is recomputed on each call.
            if (!string.IsNullOrEmpty(mPathString))
                return mPathString;

            if (!(mDiffWithMount.Difference is DiffMoved))
            {
                mPathString = mDiffWithMount.Difference.Path;
                return mPathString;
            }

            // A move shows both the source and destination paths through the localized FromTo
            // text.
            DiffMoved diffMoved = (DiffMoved)mDiffWithMount.Difference;
            mPathString = PlasticLocalization.GetString(
                PlasticLocalization.Name.FromTo, diffMoved.SrcPath, diffMoved.DstPath);
            return mPathString;
        }

        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            if (mMovedColorsCalculated)
                return mMovedColors;

            if (!(mDiffWithMount.Difference is DiffMoved))
            {
                mMovedColorsCalculated = true;
                return null;
            }

            DiffMoved diffMoved = (DiffMoved)mDiffWithMount.Difference;

            // FromTo with both paths empty leaves only the template's fixed words, which are
            // passed to the calculator as the unchanged text.
            string textUnchanged = PlasticLocalization.GetString(
                PlasticLocalization.Name.FromTo, string.Empty, string.Empty);

            mMovedColors = DiffsForMovedCalculator.CalculateContiguousDiffsForMoved(
                diffMoved.SrcPath, diffMoved.DstPath, textUnchanged);

            mMovedColorsCalculated = true;

            return mMovedColors;
        }

        /// <summary>
        /// Only clears the flag, so the next GetMovedColors call recomputes the colors.
        /// </summary>
        public void ResetMovedColors()
        {
            mMovedColorsCalculated = false;
        }

        public string GetUserName()
        {
            if (mDiffWithMount.Difference.RevInfo == null)
                return string.Empty;

            // Asks the server once for the owner's name; an empty answer leads to another request
            // on the next call.
            if (string.IsNullOrEmpty(mUserName))
                mUserName = Plastic.API.GetUserName(mDiffWithMount.Mount.RepSpec.Server,
                    mDiffWithMount.Difference.RevInfo.Owner);

            return mUserName;
        }

        public DateTime GetLocalRevisionDateTime()
        {
            if (mDiffWithMount.Difference.RevInfo == null)
                return DateTime.MinValue;

            // Reads the revision's local time stamp once and keeps it.
            if (mDateModified.Equals(DateTime.MinValue))
                mDateModified = mDiffWithMount.Difference.RevInfo.LocalTimeStamp;

            return mDateModified;
        }

        public string GetRepositorySpec()
        {
            // The repository spec text is built once from the mount and then reused.
            if (string.IsNullOrEmpty(mRepositorySpec))
                mRepositorySpec = mDiffWithMount.Mount.RepSpec.ToString();

            return mRepositorySpec;
        }
    }
}
