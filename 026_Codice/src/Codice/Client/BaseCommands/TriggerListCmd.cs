/*
 * Lists triggers from the server given by --server, or else the workspace server. With no type
 * argument it lists all triggers; otherwise it lists only those of one parsed type and event type.
 * Each trigger becomes one line built from a user --format or a default column layout. The default
 * for the full list includes a type column, which the per-type list leaves out.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TriggerListCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Position is right-aligned in 6 columns, name and path are left-aligned in 15, and owner
        /// is left-aligned in 10; index 4, the type, is skipped. Position 7 prints as "     7".
        /// Longer values are not cut, so they push later columns to the right.
        /// </summary>
        private const string TRIGGER_FORMAT = "{0, 6} {1, -15} {2, -15} {3,-10} {5} ";
        private const string TRIGGER_FORMAT_WITH_TYPE = "{0, 6} {1, -15} {2, -15} {3,-10} {4} {5} ";

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            String[] options = new String[] { "--server", "--format" };

            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            string type = cla.ReadArgument();

            string server = (cla["--server"] == null) ?
                ClientConfig.Get().GetWorkspaceServer() :
                cla["--server"];

            // An absent --format is passed on as an empty string, together with the default
            // layout.
            string outputFormat = (cla["--format"] != null) ? cla["--format"] : string.Empty;

            IBaseCommands baseCommands = new BaseCommandsImpl();

            TriggerInfo[] triggers;

            if (type == null)
            {
                triggers = baseCommands.QueryTrigger(server);

                // PrintTriggers passes its values in the order position, name, path, owner, type
                // text and filter, so indexes 0 to 5 of the final format refer to those.
                outputFormat = FormatString.GetInfoFormatString(
                    outputFormat,
                    TRIGGER_FORMAT_WITH_TYPE,
                    new object[]{
                    1,
                    "name",
                    "/path",
                    "owner",
                    "type",
                    "filter"});
            }
            else
            {
                EnumTriggerType parsedType;
                EnumTriggerEventType parsedEventType;
                if (!TriggerTypeParser.Parse(type, out parsedType, out parsedEventType))
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorNoSuchTypeTrigger, type));
                    return BaseCommandsConstants.EXIT_CODE_ERROR;
                }
                triggers = baseCommands.QueryTrigger(parsedType, parsedEventType, server);

                outputFormat = FormatString.GetInfoFormatString(
                    outputFormat,
                    TRIGGER_FORMAT,
                    new object[]{
                    1,
                    "name",
                    "/path",
                    "owner",
                    "type",
                    "filter"});
            }

            PrintTriggers(notifier, triggers, outputFormat);
            return BaseCommandsConstants.EXIT_CODE_OK;
        }

        /// <summary>
        /// Each trigger that has an owner causes one name lookup through UserInfo, and a null owner
        /// prints as an empty column.
        /// </summary>
        static void PrintTriggers(
            ICmdNotifier notifier, TriggerInfo[] triggers, string format)
        {
            foreach (TriggerInfo trigger in triggers)
                notifier.NotifyMessage(string.Format(format,
                    trigger.Position,
                    trigger.Name,
                    trigger.Path,
                    trigger.Owner != null ? UserInfo.Get().GetNameFromSeidOnDefaultServer(trigger.Owner) : string.Empty,
                    GetStringTriggerType(trigger),
                    trigger.Filter));
        }

        /// <summary>
        /// Joins event type and type in lower case with a hyphen, event first. For example, values
        /// named After and Checkin would give "after-checkin".
        /// </summary>
        static string GetStringTriggerType(
            TriggerInfo info)
        {
            return info == null ? string.Empty :
                string.Format("{0}-{1}",
                    info.EventType.ToString().ToLower(),
                    info.Type.ToString().ToLower());
        }
    }
}
