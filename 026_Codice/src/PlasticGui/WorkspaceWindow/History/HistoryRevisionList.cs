/*
 * Holds the revisions loaded for one item's history and serves them to a list view by row or by
 * changeset number. A filtered copy, when one exists, replaces the full list for every read, sort
 * and lookup. Filter rebuilds that copy from the full list each time, keeping a revision only if
 * it passes both the text filter and the branch selection. Sort reorders whichever list is current
 * in place, using HistoryViewComparer with the same workspace path and repository spec.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    /// <summary>
    /// Holds the full list it was given and an optional filtered subset; a null subset means no
    /// filter is active.
    /// </summary>
    public class HistoryRevisionList
    {
        public HistoryRevisionList(
            string wkPath,
            RepositorySpec repSpec,
            List<RepObjectInfo> revisions)
        {
            mWkPath = wkPath;
            mRepSpec = repSpec;

            mRevisions = revisions;
        }

        public int GetCount()
        {
            return GetRevisions().Count;
        }

        /// <summary>
        /// Returns the filtered list when a filter is active, otherwise the full one, so row
        /// numbers always refer to what is shown.
        /// </summary>
        public List<RepObjectInfo> GetRevisions()
        {
            if (mFilteredRevisions != null)
                return mFilteredRevisions;

            return mRevisions;
        }

        public RepObjectInfo GetRevision(int row)
        {
            // A row at or past the end returns null instead of throwing.
            if (GetRevisions().Count <= row)
                return null;

            return GetRevisions()[row];
        }

        public RepObjectInfo GetRevision(string changeset)
        {
            foreach (RepObjectInfo revision in GetRevisions())
            {
                // Only HistoryRevision entries carry a changeset number, so move and removal
                // entries are skipped.
                if (!(revision is HistoryRevision))
                    continue;

                if ((revision as HistoryRevision).ChangeSet == Convert.ToInt64(changeset))
                    return revision;
            }

            return null;
        }

        public int GetRow(RepObjectInfo revision)
        {
            if (revision == null)
                return -1;

            return GetRevisions().IndexOf(revision);
        }

        /// <summary>
        /// Sorts ascending, then reverses for descending, so a column sorted descending is the
        /// exact mirror of its ascending order.
        /// </summary>
        public void Sort(string key, bool bAscending)
        {
            List<RepObjectInfo> revisions = GetRevisions();

            revisions.Sort(new HistoryViewComparer(
                mWkPath, mRepSpec, key));

            if (bAscending)
                return;

            revisions.Reverse();
        }

        public void Filter(
            Filter filter,
            List<string> columnNames,
            List<long> branchSelection)
        {
            // With no text filter and no branch selection, the filtered list is dropped and
            // GetRevisions falls back to the full list.
            if ((filter == null || filter.IsEmpty) && branchSelection == null)
            {
                mFilteredRevisions = null;
                return;
            }

            mFilteredRevisions = new List<RepObjectInfo>();

            // Always starts from the full list, so a new filter replaces the previous one instead
            // of narrowing it.
            foreach (RepObjectInfo revision in mRevisions)
            {
                if (IsFilterMatch(filter, columnNames, revision) &&
                    IsBranchFilterMatch(revision, branchSelection))
                    mFilteredRevisions.Add(revision);
            }
        }

        bool IsFilterMatch(Filter filter, List<string> columnNames, RepObjectInfo revision)
        {
            if (filter == null || filter.IsEmpty)
                return true;

            return filter.IsNonParameterizedFilter ?
                IsFullMatch(revision, filter, columnNames) :
                IsFilterParameterized(revision, filter, columnNames);
        }

        bool IsBranchFilterMatch(RepObjectInfo revision, List<long> branchSelection)
        {
            // Null means no branch selection; an empty list instead rejects every entry of the
            // three checked kinds.
            if (branchSelection == null)
                return true;

            if (revision is HistoryRevision)
            {
                HistoryRevision rev = (HistoryRevision)revision;
                return branchSelection.Contains(rev.BranchId);
            }

            // A move passes if either its source or its destination directory revision is on a
            // selected branch.
            if (revision is MoveRealizationInfo)
            {
                MoveRealizationInfo rev = (MoveRealizationInfo)revision;
                return branchSelection.Contains(rev.SrcDirRev.BranchId) ||
                       branchSelection.Contains(rev.DstDirRev.BranchId);
            }

            if (revision is RemovedRealizationInfo)
            {
                RemovedRealizationInfo rev = (RemovedRealizationInfo)revision;
                return branchSelection.Contains(rev.DirRev.BranchId);
            }

            // Entries of any other kind are never hidden by the branch selection.
            return true;
        }

        /// <summary>
        /// Matches if any one column's text matches the whole filter.
        /// </summary>
        bool IsFullMatch(
            RepObjectInfo revision, Filter filter,
            IList<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                string columnText = HistoryInfoView.GetColumnText(
                        mWkPath, mRepSpec, revision, columnName);

                if (filter.MatchFull(columnText))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches only if every column's text satisfies the filter's condition for that column
        /// name.
        /// </summary>
        bool IsFilterParameterized(
            RepObjectInfo revision, Filter filter,
            IList<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                string columnText = HistoryInfoView.GetColumnText(
                    mWkPath, mRepSpec, revision, columnName);

                if (!filter.MatchParameter(columnText, columnName))
                    return false;
            }
            return true;
        }

        readonly List<RepObjectInfo> mRevisions;

        readonly RepositorySpec mRepSpec;
        readonly string mWkPath;
        List<RepObjectInfo> mFilteredRevisions;
    }
}
