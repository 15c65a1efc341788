/*
 * Forwards head tree and head content requests to HeadTreeSolver and changeset tree requests to
 * ChangesetTreeSolver, adding no logic of its own.
 */
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree.GameUI;

namespace Codice.Client.GameUI.Trees
{
    public static class TreeLoader
    {
        public static ConfigurationTreeNode GetHeadConfigurationTree(WorkspaceInfo wkInfo)
        {
            return HeadTreeSolver.GetHeadConfigurationTree(wkInfo);
        }

        public static ConfigurationTreeNode GetChangesetConfigurationTree(
            WorkspaceInfo wkInfo, int changeset)
        {
            return ChangesetTreeSolver.GetConfigurationTree(wkInfo, changeset);
        }

        public static GameUITreeContent GetHeadTree(WorkspaceInfo wkInfo)
        {
            return HeadTreeSolver.GetHeadTree(wkInfo);
        }
    }
}
