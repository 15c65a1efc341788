/*
 * Turns a custom filter (a set of branch GUIDs plus a filter type) into a FilterCollection. The
 * collection has a single included BrExLayoutFilter. The filter type picks which related branches
 * the layout filter adds beside the selected ones. SelectedAndRelated adds merge sources, merge
 * destinations, parents and children. PendingMergesSelected adds branches with pending merges. Any
 * other type keeps only the selected branches.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer.Layout;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public static class CustomBranchExplorer
    {
        public static FilterCollection BuildCustomSelectedBranchesFilter(
            CustomFilterData customFilterData)
        {
            // Only the two special types are checked, so CustomFilterType.Selected and any value
            // added later fall through to the plain selected-branches filter.
            if (customFilterData.CustomFilterType == CustomFilterType.SelectedAndRelated)
                return GetSelectedAndRelatedBranchesFilter(customFilterData.Branches);

            if (customFilterData.CustomFilterType == CustomFilterType.PendingMergesSelected)
                return GetSelectedBranchesPendingMergesFilter(customFilterData.Branches);

            return GetSelectedBranchesFilter(customFilterData.Branches);
        }

        static FilterCollection GetSelectedBranchesFilter(List<Guid> branches)
        {
            return new FilterCollection()
            {
                IncludedFilters = {
                    new BrExLayoutFilter(branches, RelatedBranchFlags.None)
                }
            };
        }

        static FilterCollection GetSelectedAndRelatedBranchesFilter(List<Guid> branches)
        {
            return new FilterCollection()
            {
                IncludedFilters = {
                    new BrExLayoutFilter(branches, RELATED_BRANCHES_FLAGS)
                }
            };
        }

        static FilterCollection GetSelectedBranchesPendingMergesFilter(List<Guid> branches)
        {
            return new FilterCollection()
            {
                IncludedFilters = {
                    new BrExLayoutFilter(branches, RelatedBranchFlags.IncludePendingMerges)
                }
            };
        }

        /// <summary>
        /// The four relations are combined by bitwise OR, so one layout filter pulls in merge
        /// sources, merge destinations, parents and children of every selected branch together.
        /// </summary>
        const RelatedBranchFlags RELATED_BRANCHES_FLAGS =
            RelatedBranchFlags.IncludeMergeDestinationBranches |
            RelatedBranchFlags.IncludeMergeSourceBranches |
            RelatedBranchFlags.IncludeParentBranches |
            RelatedBranchFlags.IncludeChildBranches;
    }
}
