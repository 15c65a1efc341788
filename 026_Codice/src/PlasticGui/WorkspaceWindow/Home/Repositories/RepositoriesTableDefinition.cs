/*
 * Defines the two-column repository table of name and server: headers and widths, a sort comparer
 * per column, per-cell rendering and a text filter over rows. All parts key columns by the same
 * localized header strings held in mColumnNames. Cell text for both filtering and display comes
 * from RepositoryInfoView.GetColumnText.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public static class RepositoriesTableDefinition
    {
        public static class TableFilter
        {
            public static IList<RepositoryInfo> Filter(string filterText, IList<RepositoryInfo> reps)
            {
                // A null or empty filter returns the input list itself, not a copy, so callers get
                // the same instance back.
                if (string.IsNullOrEmpty(filterText))
                    return reps;

                Filter filter = new Filter(filterText);
                List<RepositoryInfo> selectedReps = new List<RepositoryInfo>();
                // One row adapter is reused for every repository and rebound before each match, so
                // no object is created per row.
                FilterableRepo repoToCheck = new FilterableRepo();

                foreach (RepositoryInfo repInfo in reps)
                {
                    repoToCheck.SetRepositoryToCheck(repInfo);
                    // The match is tried against the text of both columns listed in mColumnNames.
                    if (filter.IsMatch(repoToCheck, mColumnNames))
                        selectedReps.Add(repInfo);
                }

                return selectedReps;
            }

            internal class FilterableRepo : Filter.IFilterableRow
            {
                internal void SetRepositoryToCheck(RepositoryInfo repInfo)
                {
                    mRepInfo = repInfo;
                }

                string Filter.IFilterableRow.GetColumnText(string columnName)
                {
                    return GetColumnText(columnName, mRepInfo);
                }

                RepositoryInfo mRepInfo;
            }
        }

        public static PlasticTableColumn[] BuildColumns(
            int columnNameWidth, int serverNameWidth)
        {
            // Order matters: index 0 is the name column, drawn with icon and text, and index 1 is
            // the server column. The cell renderer identifies the name column by mColumnNames[0].
            return new PlasticTableColumn[]
            {
            new PlasticTableColumn(mColumnNames[0], columnNameWidth, PlasticTableColumn.Render.IconAndText),
            new PlasticTableColumn(mColumnNames[1], serverNameWidth, PlasticTableColumn.Render.Text),
            };
        }

        public static Dictionary<string, IComparer<RepositoryInfo>> BuildColumnComparers()
        {
            // Keys must equal the column header strings. The name column sorts by the whole
            // RepositoryInfo as a repository name; the server column sorts by the Server string.
            return new Dictionary<string, IComparer<RepositoryInfo>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                  BuildPlasticTableComparer<RepositoryInfo>.Build(
                      PlasticTableColumn.Type.RepositoryName,
                      delegate(RepositoryInfo r) { return r; }) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ServerColumn),
                  BuildPlasticTableComparer<RepositoryInfo>.Build(
                      PlasticTableColumn.Type.String,
                      delegate(RepositoryInfo r) { return r.Server; }) },
            };
        }

        public static Func<string, int, IList<RepositoryInfo>, PlasticTableCell> BuildCellRenderFunction()
        {
            return delegate(string columnName, int row, IList<RepositoryInfo> entries)
            {
                // row indexes the list passed in, which must hold at least row + 1 entries.
                RepositoryInfo repInfo = entries[row];

                bool bIsNameColumn = columnName == mColumnNames[0];
                bool bIsDeleted = RepositoryInfo.IsDeleted(repInfo);

                // Only the name column gets an icon and hyperlink style. A deleted repository uses
                // the disabled color in every column, so its server cell is plain text with no
                // icon in the disabled color.
                return new PlasticTableCell(
                    GetColumnText(columnName, repInfo),
                    GetImageType(bIsNameColumn, bIsDeleted),
                    bIsNameColumn ? PlasticTableCell.StyleType.Hyperlink : PlasticTableCell.StyleType.Default,
                    bIsDeleted ? PlasticTableCell.ColorType.Disabled : PlasticTableCell.ColorType.Default);
            };
        }

        static PlasticTableCell.ImageType GetImageType(
            bool isNameColumn, bool isDeletedRepository)
        {
            if (!isNameColumn)
                return PlasticTableCell.ImageType.None;

            return isDeletedRepository ? PlasticTableCell.ImageType.DeletedRepo : PlasticTableCell.ImageType.Repo;
        }

        static string GetColumnText(string columnName, RepositoryInfo repInfo)
        {
            return RepositoryInfoView.GetColumnText(columnName, repInfo);
        }

        /// <summary>
        /// Localized once, when the class is first initialized. The comparer keys and
        /// RepositoryInfoView look up the same names again, so all must yield identical text.
        /// </summary>
        static readonly List<string> mColumnNames = new List<string>()
        {
            PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
            PlasticLocalization.GetString(PlasticLocalization.Name.ServerColumn)
        };
    }
}
