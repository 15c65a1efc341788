/*
 * Keeps the paths of a command within one workspace. In single-workspace mode the check is
 * delegated and the paths come back as given. Otherwise each path is grouped by the workspace the
 * cache finds for it, and paths with no workspace are reported as ISNOT_WK errors. The group with
 * the most paths is then chosen, and every path of the other groups is reported with the same
 * error.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.CM.WorkspaceServer
{
    public static class WorkspacePathsClassifier
    {
        public class WorkspacePaths
        {
            public IList<string> Paths;
            public WorkspaceInfo WkInfo;
        }

        public static WorkspacePaths GetValidWorkspacePaths(
            IList<string> paths,
            IList<ItemError> notInWorkspaceErrors,
            bool bAllowSingleWkOnly,
            string command)
        {
            // This branch adds nothing to notInWorkspaceErrors; all paths are returned with the
            // workspace the checker gives.
            if (bAllowSingleWkOnly)
            {
                WorkspacePaths result = new WorkspacePaths();
                result.WkInfo = SingleWorkspaceChecker.Check(
                    paths, command);
                result.Paths = paths;
                return result;
            }

            // Example: three paths in workspace A, two in B and one outside any workspace give two
            // groups and one error so far.
            ICollection<WorkspacePaths> pathsByWk =
                ClassifyPathsByWorkspace(paths, notInWorkspaceErrors);

            // Every path lay outside a workspace, and their errors are already in the list.
            if (pathsByWk.Count == 0)
                return null;

            WorkspacePaths mostUsedWorkspace = GetMostUsedWorkspacePaths(pathsByWk);

            DiscardPathsInOtherWorkspaces(pathsByWk, mostUsedWorkspace, notInWorkspaceErrors);
            return mostUsedWorkspace;
        }

        static ICollection<WorkspacePaths> ClassifyPathsByWorkspace(
            IList<string> paths,
            IList<ItemError> notInWorkspaceErrors)
        {
            // Groups are keyed by WorkspaceInfo, so two paths share a group only when the
            // dictionary treats their WorkspaceInfo values as equal keys.
            Dictionary<WorkspaceInfo, WorkspacePaths> result =
                new Dictionary<WorkspaceInfo, WorkspacePaths>();

            foreach (string path in paths)
            {
                WorkspaceInfo wkInfo = WorkspaceCache.Get().
                    FindWorkspaceForPath(path);

                if (wkInfo == null)
                {
                    notInWorkspaceErrors.Add(
                        new ItemError(path, new CmException("ISNOT_WK", path)));
                    continue;
                }

                WorkspacePaths wkPaths;
                if (!result.TryGetValue(wkInfo, out wkPaths))
                {
                    wkPaths = new WorkspacePaths();
                    wkPaths.WkInfo = wkInfo;
                    wkPaths.Paths = new List<string>();
                    result.Add(wkInfo, wkPaths);
                }

                wkPaths.Paths.Add(path);
            }

            return result.Values;
        }

        static WorkspacePaths GetMostUsedWorkspacePaths(
            ICollection<WorkspacePaths> candidates)
        {
            WorkspacePaths mostUsedWorkspace = null;
            int maxNumberPaths = -1;
            foreach (WorkspacePaths wkPaths in candidates)
            {
                // A strictly smaller count is skipped, so on a tie the later group in enumeration
                // order replaces the earlier one; starting at -1 makes the first group always
                // taken.
                if (wkPaths.Paths.Count < maxNumberPaths)
                    continue;

                mostUsedWorkspace = wkPaths;
                maxNumberPaths = wkPaths.Paths.Count;
            }

            return mostUsedWorkspace;
        }

        static void DiscardPathsInOtherWorkspaces(
            ICollection<WorkspacePaths> pathsByWk,
            WorkspacePaths mostUsedWorkspace,
            IList<ItemError> notInWorkspaceErrors)
        {
            // Continuing the example, B's two paths become ISNOT_WK errors, and A is returned with
            // its three paths.
            foreach (WorkspacePaths wkPaths in pathsByWk)
            {
                if (wkPaths == mostUsedWorkspace)
                    continue;

                foreach (string path in wkPaths.Paths)
                    notInWorkspaceErrors.Add(
                        new ItemError(path, new CmException("ISNOT_WK", path)));
            }
        }
    }
}
