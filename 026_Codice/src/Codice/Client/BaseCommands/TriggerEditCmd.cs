/*
 * Edits an existing trigger in place. The type text and old position locate it on the server, and
 * any of --name, --script, --position and --filter overwrite the matching fields. Trigger.Edit
 * then validates the merged result and sends the update. Options left out keep the values read
 * from the server, and the type itself cannot be changed here.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TriggerEditCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_EDIT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_EDIT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_EDIT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            String[] options = new String[] { "--name", "--script", "--position", "--filter", "--server" };

            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            string type = cla.ReadArgument();
            string oldPosition = cla.ReadArgument();
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(oldPosition))
            {
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // This runs before the type is parsed, so a bad position throws CmClientException even
            // when the type is also wrong.
            int intOldPosition = TriggerCreateCmd.CheckValidPosition(oldPosition);

            String filter = cla["--filter"];
            String script = cla["--script"];
            String name = cla["--name"];
            String position = cla["--position"];
            String server = cla["--server"];

            if (server == null)
                server = ClientConfig.Get().GetWorkspaceServer();

            EnumTriggerType parsedType;
            EnumTriggerEventType parsedEventType;
            if (!TriggerTypeParser.Parse(
                type, out parsedType, out parsedEventType))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorNoSuchTypeTrigger, type));

                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // The lookup uses the old position. A missing trigger throws CmException
            // TRIGGER_NOT_EXISTS out of Execute, because this command catches no exceptions,
            // unlike create and delete.
            TriggerInfo trigger = CmConnection.Get().GetTriggerHandler(server).
                GetTrigger(parsedType, parsedEventType, intOldPosition);

            if (trigger == null)
            {
                throw new CmException("TRIGGER_NOT_EXISTS");
            }

            if (filter != null) trigger.Filter = filter;
            if (name != null) trigger.Name = name;
            // A new position goes through the same positive-integer check. Because --script
            // replaces Path, Trigger.Edit re-runs the web-trigger check on it, and it also
            // re-checks the name even when only the filter changed.
            if (position != null) trigger.Position = TriggerCreateCmd.CheckValidPosition(position);
            if (script != null) trigger.Path = script;

            Trigger.Edit(trigger, server);
            return BaseCommandsConstants.EXIT_CODE_OK;
        }
    }
}
