/*
 * Prints the trigger type names a user can give: a header, a blank line, then one tab-indented
 * "event-type" line for each pair of event and type names, in lower case. Two type names are
 * handled specially: "merge" gets only a "before-merge" line, and "security" gets a single
 * "security (after-security)" line.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TriggerShowTypesCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_SHOWTYPES");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_SHOWTYPES");
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            // A null option list is passed to the check. A failure prints only the error, without
            // the usage text the other trigger commands add.
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ListTriggerTypes));

            notifier.NotifyMessage(string.Empty);

            PrintTriggerTypes(notifier);

            return BaseCommandsConstants.EXIT_CODE_OK;
        }

        static void PrintTriggerTypes(ICmdNotifier notifier)
        {
            string[] typeValues = System.Enum.GetNames(typeof(EnumTriggerType));
            string[] eventValues = System.Enum.GetNames(typeof(EnumTriggerEventType));

            foreach (string typeValue in typeValues)
            {
                // These comparisons use the enum names as declared and are case-sensitive, so they
                // match only names spelled exactly "merge" and "security".
                if (typeValue == "merge")
                {
                    notifier.NotifyMessage("\tbefore-" + typeValue.ToLower());
                    continue;
                }

                if (typeValue == "security")
                {
                    notifier.NotifyMessage(string.Format(
                        "\t{1} ({0}-{1})", "after", typeValue.ToLower()));
                    continue;
                }

                // Output order follows Enum.GetNames, with types in the outer loop and events in
                // the inner one.
                foreach (string eventValue in eventValues)
                    notifier.NotifyMessage(string.Format(
                        "\t{0}-{1}", eventValue.ToLower(), typeValue.ToLower()));
            }
        }
    }
}
