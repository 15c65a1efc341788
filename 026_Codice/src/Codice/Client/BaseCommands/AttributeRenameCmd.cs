/*
 * Renames an attribute in the current repository. Two positional arguments are required, the old
 * name and then the new name; if either is missing, the usage is printed and 1 returned.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_RENAME");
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

            string attributeName = cla.ReadArgument();
            string newAttributeName = cla.ReadArgument();
            if (attributeName == null || newAttributeName == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Both names go straight to Attribute.Rename against the current repository. Unlike
            // create and edit, no spec parsing or repository resolution is done here, so each
            // string is passed unchanged.
            RepositoryInfo repInfo = GetCurrentRepository();
            Attribute.Rename(repInfo, attributeName, newAttributeName);
            return 0;
        }
    }
}
