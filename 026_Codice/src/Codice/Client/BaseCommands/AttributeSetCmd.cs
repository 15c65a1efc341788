/*
 * Assigns a value to an attribute on an object. Execute reads three positional arguments in fixed
 * order: object spec, attribute name and value. It stops at the first missing one, printing the
 * usage text and returning exit code 1.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeSetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE_SET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE_SET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE_SET");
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

            string attributeValue = cla.ReadArgument();
            if (attributeValue == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // No spec parsing happens in this command; the three strings reach Attribute.Set
            // exactly as read, with the current repository supplied as context. Extra trailing
            // arguments are not checked.
            RepositoryInfo repInfo = GetCurrentRepository();
            Attribute.Set(repInfo, objectSpec, attributeName, attributeValue);
            return 0;
        }
    }
}
