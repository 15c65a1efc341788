/*
 * Console command whose Execute prints its localized description and then its localized help text,
 * and always returns 0. Its usage text comes from a separate resource key and Execute does not
 * print it.
 */
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ObjectSpecCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_OBJECTSPEC");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_OBJECTSPEC");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_OBJECTSPEC");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            notifier.NotifyMessage(DoGetDescription());
            notifier.NotifyMessage(DoGetHelp());

            // The arguments are never read, so every invocation gives the same output and exit
            // code.
            return 0;
        }

    }
}
