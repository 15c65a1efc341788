/*
 * Orders a merge's result conflicts using a WorkspaceDependenciesChecker built from the workspace,
 * mount, path resolver and tree handler, and returns the list that checker produces.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Ls;
using Codice.Client.Commands;
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class SortMergeOperations
    {
        internal static List<Difference> Sort(WorkspaceInfo wkInfo, MountPointWithPath mount, MergePathResolver pathResolver, IWorkspaceTreeHandler treeHandler, MergeResult merges)
        {
            var dependenciesChecker = new WorkspaceDependenciesChecker(wkInfo, mount, pathResolver, treeHandler);
            return dependenciesChecker.GetSortedOperations(merges.ResultConflicts);
        }
    }
}
