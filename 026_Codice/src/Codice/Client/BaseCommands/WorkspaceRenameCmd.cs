/*
 * Console command that renames a workspace through RenameWorkspaceCmdImpl. With one argument it
 * renames the current workspace. With two arguments it renames the named workspace.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_RENAME");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string oldName = cla.ReadArgument();
            string newName = cla.ReadArgument();

            if (string.IsNullOrEmpty(oldName))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // With a single argument, that argument is the new name, and an empty old name marks
            // the current workspace.
            if (string.IsNullOrEmpty(newName))
            {
                newName = oldName;
                oldName = string.Empty;
            }

            return RenameWorkspace(notifier, oldName, newName);
        }

        int RenameWorkspace(ICmdNotifier notifier, string oldName, string newName)
        {
            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

            // An empty old name selects the current workspace; otherwise the workspace is looked
            // up by name.
            WorkspaceInfo wkInfo = string.IsNullOrEmpty(oldName) ?
                GetCurrentWorkspace(true) : wkHandler.GetWorkspaceInfo(oldName);

            // Unlike the usage errors above, which return 1, this CmException propagates out of
            // Execute. When the current workspace is missing, the message carries an empty name.
            if (wkInfo == null)
                throw new CmException("WK_DOESNT_EXIST", oldName);

            RenameWorkspaceCmdImpl renameCmdImp = new RenameWorkspaceCmdImpl(notifier);
            renameCmdImp.RenameWorkspace(wkInfo, newName);

            return 0;
        }
    }
}
