/*
 * Checks that a new workspace name has at most 100 characters and is a valid object name, refuses
 * dynamic workspaces, and asks the workspace handler to rename the workspace.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RenameWorkspaceCmdImpl : CmdImpl
    {
        public RenameWorkspaceCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public WorkspaceInfo RenameWorkspace(
            WorkspaceInfo wkInfo, string newName)
        {
            ArgumentsCheck.CheckFieldSize(
                newName, LocalizedField.GetWkNameField(),
                100);

            ArgumentsCheck.CheckObjectName(
                newName, LocalizedField.GetWkNameField());

            IWorkspaceHandler wkHandler =
                CmConnection.Get().GetWorkspaceHandler();

            if (wkInfo.IsDynamic)
                throw new CmClientException("ERROR_CANNOT_RENAME_DYNAMIC_WK");

            wkHandler.RenameWorkspace(wkInfo, newName);

            // Returns the same instance it received.
            return wkInfo;
        }
    }
}
