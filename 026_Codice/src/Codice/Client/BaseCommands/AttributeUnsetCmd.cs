/*
 * Removes an attribute from an object. Execute follows the set command without the value: it reads
 * an object spec and then an attribute name, returning 1 with the usage text as soon as one is
 * missing.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeUnsetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_UNSET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_UNSET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_UNSET");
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

            string objectSpec = cla.ReadArgument();
            if (objectSpec == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string attributeName = cla.ReadArgument();
            if (attributeName == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Both strings are passed as read to Attribute.Unset with the current repository as
            // context; extra trailing arguments are not checked.
            RepositoryInfo repInfo = GetCurrentRepository();
            Attribute.Unset(repInfo, objectSpec, attributeName);
            return 0;
        }
    }
}
