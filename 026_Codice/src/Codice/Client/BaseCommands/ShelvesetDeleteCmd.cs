/*
 * Deletes a shelve named by the first free argument. It accepts no options, and an empty or
 * missing spec prints the usage text. Further free arguments are not read. The shelve is looked up
 * in the current repository unless its spec names another one.
 */
using log4net;

using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShelvesetDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // No option list is passed, so the option check is run with none allowed.
            if (!CheckCommandOptions.Check(cla, null, out string errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return (int)BaseCommandsExitCode.Error;
            }

            string shelveSpecString = cla.ReadArgument();

            if (string.IsNullOrEmpty(shelveSpecString))
            {
                notifier.NotifyError(GetUsage(cla));
                return (int)BaseCommandsExitCode.Error;
            }

            return DeleteShelveset(shelveSpecString);
        }

        internal int DeleteShelveset(string shelveSpecString)
        {
            // The current repository is used only when the shelve spec does not name one.
            return Shelveset.Delete(shelveSpecString, GetCurrentRepository());
        }
    }
}
