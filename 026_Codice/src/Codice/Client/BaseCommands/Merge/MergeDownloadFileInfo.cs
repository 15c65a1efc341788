/*
 * Download record that also carries the workspace tree node being merged, so queue callbacks can
 * write local info back to that node. Its name and revision are taken from the node.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeDownloadFileInfo : DownloadFileInfo
    {
        internal MergeDownloadFileInfo(
            RepositorySpec repSpec,
            WorkspaceTreeNode wkNode,
            bool bFileExist)
            : base(repSpec, wkNode.RevInfo, true, wkNode.Name, bFileExist)
        {
            WkNode = wkNode;
        }

        internal WorkspaceTreeNode WkNode;
    }
}
