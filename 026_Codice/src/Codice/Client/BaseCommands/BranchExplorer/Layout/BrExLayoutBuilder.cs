/*
 * Computes a layout by giving each changeset a column from its place in the date-sorted list, and
 * each shown branch a row in the order GetBranches returns them. Column and row times SPACING
 * become rectangles through the vertical screen layout, and the drawing size grows to the farthest
 * right and bottom edges.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// Lays changesets out in columns by date and branches in rows, skipping hidden branches.
    /// </summary>
    public class BrExLayoutBuilder
    {
        public BrExLayout CalculateLayout(
            BrExTree explorerTree,
            HiddenBranchManager hiddenBranchManager,
            DisplayOptions options,
            bool bSkipHiddenBranches)
        {
            BrExLayout layout = new BrExLayout();
            DefaultScreenLayout screenLayout = new VerticalScreenLayout(layout);

            var columns = new Dictionary<BrExChangeset, int>();
            List<BrExChangeset> changesets = explorerTree.GetChangesetsSortedByDate();
            for (int i = 0; i < changesets.Count; i++)
                columns[changesets[i]] = i;

            int width = 0;
            int height = 0;
            int row = 0;
            foreach (BrExBranch branch in explorerTree.GetBranches())
            {
                if (bSkipHiddenBranches && hiddenBranchManager.IsHidden(branch.Guid))
                    continue;

                foreach (BrExChangeset cset in branch.Changesets)
                {
                    // Example: the third changeset by date (column 2) on the second shown branch
                    // (row 1) is asked for at 120, 60. Every changeset of a shown branch must be
                    // in the date-sorted list, or this dictionary lookup throws.
                    BrExRectangle rect = screenLayout.GetRectangle(
                        columns[cset] * SPACING, row * SPACING);
                    layout.ChangesetRectangles[cset.Guid] = rect;

                    if (rect.X + rect.Width > width)
                        width = rect.X + rect.Width;
                    if (rect.Y + rect.Height > height)
                        height = rect.Y + rect.Height;
                }

                // Only shown branches advance the row, so hidden ones leave no empty row.
                row++;
            }

            layout.Size = new BrExRectangle(0, 0, width, height);
            return layout;
        }

        const int SPACING = 60;
    }
}
