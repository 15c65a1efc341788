/*
 * Registers the obliterate console command, with its description, usage and help taken from
 * localized resources. Running it performs no obliterate and only reports that the operation is
 * disabled.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Utils;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class ObliterateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_OBLITERATE"); 
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_OBLITERATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_OBLITERATE"); 
        }

        public override int Execute(CommandLineArguments cla)
        {
            // The command-line arguments are ignored: the disabled-operation message is shown and
            // exit code 1 is returned on every call.
            NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.OperationDisabled));
            return 1;
        }
    }
}
