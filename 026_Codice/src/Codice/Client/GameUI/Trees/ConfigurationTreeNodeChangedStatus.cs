/*
 * Reports whether a node's file on disk differs from its recorded local info. Private, unloaded,
 * revision-less, checked-out and directory nodes all return false without touching the disk. Only
 * the remaining files reach ChangedFileChecker, with file time taken into account.
 */
using Codice.Client.Common.GameUI;
using Codice.Client.BaseCommands;

namespace Codice.Client.GameUI.Trees
{
    public static class ConfigurationTreeNodeChangedStatus
    {
        public static bool IsChanged(ConfigurationTreeNode node, string path)
        {
            if (node is PrivateConfigurationTreeNode)
                return false;
            if (!node.IsLoaded)
                return false;
            if (node.RevInfo == null)
                return false;
            if (node.RevInfo.CheckedOut)
                return false;
            if (node.IsDirectory)
                return false;

            return ChangedFileChecker.IsChanged(
                node.LocalInfo, path, false /*bIgnoreFileTime*/);
        }
    }
}
