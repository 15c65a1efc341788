/*
 * Loads the workspace tree from its client path and returns true only when a root node exists and
 * has children.
 */
using Codice.CM.Common;

namespace PlasticGui.Help.Conditions
{
    public static class WorkspaceHasControlledContentsCondition
    {
        public static bool Evaluate(
            WorkspaceInfo wkInfo,
            IPlasticAPI api)
        {
            Codice.Client.Commands.WkTree.WorkspaceTreeNode rootNode =
                api.GetWorkspaceTree(
                    wkInfo, wkInfo.ClientPath);

            return rootNode != null && rootNode.HasChildren;
        }
    }
}
