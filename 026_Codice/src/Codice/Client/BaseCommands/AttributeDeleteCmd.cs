/*
 * Deletes every attribute named in the remaining arguments from the current repository, one at a
 * time in argument order.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_DELETE");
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

            RepositoryInfo repInfo = GetCurrentRepository();
            int deleteCount = 0;
            string attributeName;
            // Names are passed exactly as typed, without spec parsing. If a Delete call throws,
            // the attributes already removed stay deleted and the later names are not attempted.
            while ((attributeName = cla.ReadArgument()) != null)
            {
                Attribute.Delete(repInfo, attributeName);
                deleteCount++;
            }

            // Zero names given means nothing ran, which is treated as a usage error returning 1.
            if (deleteCount > 0)
                return 0;

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }
    }
}
