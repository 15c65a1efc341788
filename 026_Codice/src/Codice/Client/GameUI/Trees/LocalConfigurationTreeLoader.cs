/*
 * Wraps WorkspaceConfigurationTreeLoader. GetLocalTree loads from the workspace client path with
 * only controlled items. GetLocalNode loads from any workspace path and also includes items that
 * are not controlled.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using CmConnection = Codice.Client.Common.CmConnection;
using WorkspaceConfigurationTreeLoader = Codice.CM.WorkspaceServer.Tree.GameUI.WorkspaceConfigurationTreeLoader;

namespace Codice.Client.GameUI.Trees
{
    public static class LocalConfigurationTreeLoader
    {
        public static ConfigurationTreeNode GetLocalTree(WorkspaceInfo wkInfo)
        {
            return WorkspaceConfigurationTreeLoader.GetLocalConfigurationTree(
                wkInfo, wkInfo.ClientPath, true /*bOnlyControlled*/);
        }

        public static ConfigurationTreeNode GetLocalNode(WorkspaceInfo wkInfo, string wkPath)
        {
            return WorkspaceConfigurationTreeLoader.GetLocalConfigurationTree(
                wkInfo, wkPath, false /*bOnlyControlled*/);
        }
    }
}
