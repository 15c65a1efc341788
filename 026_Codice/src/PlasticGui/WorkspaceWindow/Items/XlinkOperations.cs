/*
 * Creates or edits an xlink through XLinkCmdImpl, then refreshes the items view with the xlink
 * path selected and refreshes the pending changes view. If the command throws, no refresh happens.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.Items
{
    internal static class XlinkOperations
    {
        public static void CreateXlink(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            XLinkCmdImpl.XlinkParams xlinkParams)
        {
            // A new command object is built with a null argument on each call.
            var xlinkCmd = new XLinkCmdImpl(null);

            xlinkCmd.CreateXlink(xlinkParams);

            List<string> paths = new List<string>();
            // RefreshAndSelect takes a list, so the single xlink path is wrapped in one.
            paths.Add(xlinkParams.path);

            itemsView.RefreshAndSelect(paths);

            window.RefreshView(ViewType.PendingChangesView);
        }

        public static void EditXlink(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            XLinkCmdImpl.XlinkParams xlinkParams)
        {
            var xlinkCmd = new XLinkCmdImpl(null);

            xlinkCmd.EditXlink(xlinkParams);

            List<string> paths = new List<string>();
            paths.Add(xlinkParams.path);

            itemsView.RefreshAndSelect(paths);

            window.RefreshView(ViewType.PendingChangesView);
        }
    }
}
