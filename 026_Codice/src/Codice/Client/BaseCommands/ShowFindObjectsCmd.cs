/*
 * Prints a localized heading followed by the same help text that DoGetHelp returns, which lists
 * the objects usable in find queries. No options are accepted. Execute returns 1 after reporting
 * an option error, and otherwise returns 0 after printing both messages.
 */
using System.Text;

using Codice.CM.Common;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class ShowFindObjectsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOW_FIND_OBJECTS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOW_FIND_OBJECTS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOW_FIND_OBJECTS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string errorMsg;

            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                return 1;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ListFindObjects));
            // Reuses the command's own help resource as the output body, so the help and the
            // command output show the same list.
            notifier.NotifyMessage(CmHelpLocalization.GetString("CMD_HELP_SHOW_FIND_OBJECTS"));

            return 0;
        }
    }
}
