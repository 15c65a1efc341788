/*
 * Prints a localized heading followed by every permission name that ClientPermissions reports. No
 * options are accepted, and no arguments are read.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class ShowPermissionsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWPERMISSIONS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWPERMISSIONS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWPERMISSIONS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string errorMsg;

            // Passing null here means the command declares no options of its own; any option error
            // that Check reports ends the command with 1.
            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                return 1;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ListPermissionsKey));

            // The permission list comes from the client in a single call to GetAllPermissionNames.
            notifier.NotifyMessage(ClientPermissions.GetAllPermissionNames());

            return 0;
        }
    }
}
