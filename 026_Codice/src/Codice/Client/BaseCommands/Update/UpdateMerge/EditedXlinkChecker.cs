/*
 * Answers whether any workspace xlink has had its target changed locally, computing the answer
 * once per instance and reusing it. It lists the workspace xlinks from the tree handler and maps
 * each one's repository path to a workspace path. It then looks up the changed node there and asks
 * XlinkChangedChecker whether that node's xlink target differs from the loaded one.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Update.UpdateMerge
{
    internal class EditedXlinkChecker
    {
        internal EditedXlinkChecker(WorkspaceInfo wkInfo, IWorkspaceTreeHandler wkTreeHandler)
        {
            mWkInfo = wkInfo;
            mWkTreeHandler = wkTreeHandler;
        }

        internal bool IsSomeXlinkEdited()
        {
            if (!mbInitialized)
                mbThereAreEditedXlinks = AreThereEditedXlinks();

            return mbThereAreEditedXlinks;
        }

        bool AreThereEditedXlinks()
        {
            // Set before the search, so a null xlink list is also remembered as false and later
            // calls don't query the tree handler again.
            mbInitialized = true;

            Codice.Client.Commands.Xlinks.WorkspaceXlinkList wkXlinkList = mWkTreeHandler.GetWorkspaceXlinks(mWkInfo);
            if (wkXlinkList == null)
                return false;

            foreach (Codice.Client.Commands.Xlinks.WorkspaceXlink wkXlink in wkXlinkList.GetXLinksList())
            {
                string wkPath = Codice.Client.Common.WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath, wkXlink.Path, System.IO.Path.DirectorySeparatorChar);

                Codice.Client.Commands.Tree.TreeChangedNode changedNode = mWkTreeHandler.GetChangedNodeForPath(
                    mWkInfo, wkPath);

                // An xlink with no changed node at its path is untouched locally. The loop returns
                // at the first xlink whose target changed.
                if (changedNode == null)
                    continue;

                if (Codice.CM.Common.Tree.XlinkChangedChecker.IsTargetChanged(changedNode.Xlink, wkXlink))
                    return true;
            }

            return false;
        }

        Codice.Client.Commands.IWorkspaceTreeHandler mWkTreeHandler;
        Codice.CM.Common.WorkspaceInfo mWkInfo;

        bool mbInitialized = false;
        bool mbThereAreEditedXlinks = false;
    }
}
