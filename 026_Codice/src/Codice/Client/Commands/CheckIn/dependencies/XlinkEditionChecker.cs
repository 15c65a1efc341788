using Codice.Client.BaseCommands;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands.CheckIn.dependencies
{
    /// <summary>
    /// Tells whether a changed xlink node differs from the xlink the workspace has loaded at its
    /// path (its target changeset, rules or flags were edited).
    /// </summary>
    public class XlinkEditionChecker : UncoInvolvedMergesFinder.IXlinkEditionChecker
    {
        public XlinkEditionChecker(WorkspaceInfo wkInfo, IWorkspaceTreeHandler treeHandler)
        {
            mWkInfo = wkInfo;
            mTreeHandler = treeHandler;
        }

        public bool IsXlinkEdited(TreeChangedNode xlinkChg)
        {
            if (xlinkChg == null || !xlinkChg.Xlinked)
                return false;

            Xlink loaded = mTreeHandler.GetXlinkForPath(xlinkChg.GetClientPath(mWkInfo.ClientPath));

            if (loaded == null)
                return true;

            return XlinkChangedChecker.IsChanged(xlinkChg.Xlink, loaded);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceTreeHandler mTreeHandler;
    }
}
