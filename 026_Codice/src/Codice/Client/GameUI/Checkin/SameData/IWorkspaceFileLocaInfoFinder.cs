/*
 * Gets the local file info of the workspace file behind a tree change node.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;

namespace Codice.Client.GameUI.Checkin.SameData
{
    public interface IWorkspaceFileLocaInfoFinder
    {
        FileLocalInfo GetWkFileLocalInfo(TreeChangedNode chg);
    }
}
