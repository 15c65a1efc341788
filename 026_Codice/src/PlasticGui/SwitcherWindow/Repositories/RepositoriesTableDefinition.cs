/*
 * Describes the two-column repositories table: headers and widths, per-column sort comparers, how
 * each cell is drawn, and how a filter string narrows the list. The localized Name and Server
 * strings serve as column identifiers throughout, so header names, comparer keys, render checks
 * and filter columns must stay in step with mColumnNames.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public static class RepositoriesTableDefinition
    {
        public static PlasticTableColumn[] BuildColumns(
            int columnNameWidth,
            int serverNameWidth)
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(mColumnNames[0],
                    columnNameWidth, PlasticTableColumn.Render.IconAndText),
                new PlasticTableColumn(mColumnNames[1],
                    serverNameWidth, PlasticTableColumn.Render.Text)
            };
        }

        /// <summary>
        /// These keys are fetched from localization again here and match mColumnNames only because
        /// both use the same two names. The name column sorts whole RepositoryInfo values with the
        /// repository-name comparer type; the server column sorts the Server string.
        /// </summary>
        public static Dictionary<string, IComparer<RepositoryInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<RepositoryInfo>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    BuildPlasticTableComparer<RepositoryInfo>.Build(
                        PlasticTableColumn.Type.RepositoryName,
                        delegate(RepositoryInfo r) { return r; })
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ServerColumn),
                    BuildPlasticTableComparer<RepositoryInfo>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(RepositoryInfo r) { return r.Server; })
                }
            };
        }

        public static Func<string, int, IList<RepositoryInfo>, PlasticTableCell>
            BuildCellRenderFunction()
        {
            // For example, a deleted repository renders its server column as text with no icon,
            // Small style and Disabled colour, while its name column gets the deleted-repository
            // icon and Bold style.
            return delegate(string columnName, int row, IList<RepositoryInfo> entries)
            {
                RepositoryInfo repInfo = entries[row];

                bool bIsNameColumn = columnName == mColumnNames[0];
                bool bIsDeletedRepository = RepositoryInfo.IsDeleted(repInfo);

                return new PlasticTableCell(
                    GetColumnText(columnName, repInfo),
                    GetImageType(bIsNameColumn, bIsDeletedRepository),
                    bIsNameColumn ? PlasticTableCell.StyleType.Bold : PlasticTableCell.StyleType.Small,
                    bIsDeletedRepository ? PlasticTableCell.ColorType.Disabled : PlasticTableCell.ColorType.Default);
            };
        }

        static PlasticTableCell.ImageType GetImageType(
            bool isNameColumn,
            bool isDeletedRepository)
       {
            if (!isNameColumn)
                return PlasticTableCell.ImageType.None;

            return isDeletedRepository ?
                PlasticTableCell.ImageType.DeletedRepository :
                PlasticTableCell.ImageType.Repository;
        }

        static string GetColumnText(string columnName, RepositoryInfo repInfo)
        {
            return RepositoryInfoView.GetColumnText(columnName, repInfo);
        }

        /// <summary>
        /// Index 0 is the name column and index 1 the server column; both strings are resolved
        /// once, when the type is first initialized.
        /// </summary>
        static readonly List<string> mColumnNames = new List<string>()
        {
            PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
            PlasticLocalization.GetString(PlasticLocalization.Name.ServerColumn)
        };

        public static class TableFilter
        {
            public static IList<RepositoryInfo> Filter(string filterText, IList<RepositoryInfo> reps)
            {
                // A null or empty filter returns the caller's own list instance, not a copy;
                // otherwise a new list is built, keeping the original order.
                if (string.IsNullOrEmpty(filterText))
                    return reps;

                Filter filter = new Filter(filterText);

                List<RepositoryInfo> result = new List<RepositoryInfo>();
                // One row adapter is reused for every repository and re-pointed before each
                // IsMatch call, so it reflects only the repository currently being tested.
                FilterableRepo filterableRepo = new FilterableRepo();

                foreach (RepositoryInfo repInfo in reps)
                {
                    filterableRepo.SetRepositoryToCheck(repInfo);

                    if (filter.IsMatch(filterableRepo, mColumnNames))
                        result.Add(repInfo);
                }

                return result;
            }

            /// <summary>
            /// Lets the generic filter read a repository's column text through the same lookup the
            /// cells use, so filtering matches what is displayed.
            /// </summary>
            internal class FilterableRepo : Filter.IFilterableRow
            {
                internal void SetRepositoryToCheck(RepositoryInfo repInfo)
                {
                    mRepInfo = repInfo;
                }

                string Filter.IFilterableRow.GetColumnText(string columnName)
                {
                    return RepositoriesTableDefinition.GetColumnText(columnName, mRepInfo);
                }

                RepositoryInfo mRepInfo;
            }
        }
    }
}
