/*
 * Deletes one trigger, identified by its type text and position, on the server named by --server
 * or else the workspace server. The TriggerInfo sent carries only the position, type and event
 * type. The removal goes through BaseCommandsImpl, and a CmException from it becomes an error
 * message and an error code.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TriggerDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            String[] options = new String[] { "--server" };

            string error;
            if (!CheckCommandOptions.Check
                (cla, options, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // Type comes first and position second, and both must be present and non-empty.
            string strtype = cla.ReadArgument();
            string position = cla.ReadArgument();

            if (string.IsNullOrEmpty(strtype) || string.IsNullOrEmpty(position))
            {
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            string server = cla["--server"];

            TriggerInfo trigger = new TriggerInfo();
            // The position is checked before the type, so "rm badtype 0" fails on the position
            // with a thrown CmClientException rather than on the type with an error code.
            trigger.Position = TriggerCreateCmd.CheckValidPosition(position);

            if (!TriggerTypeParser.Parse(strtype, out trigger.Type, out trigger.EventType))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorNoSuchTypeTrigger, strtype));

                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // The client configuration is read only after both arguments have parsed.
            if (server == null)
                server = ClientConfig.Get().GetWorkspaceServer();

            IBaseCommands baseCommands = new BaseCommandsImpl();

            try
            {
                baseCommands.RemoveTrigger(trigger, server);
                return BaseCommandsConstants.EXIT_CODE_OK;
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }
        }
    }
}
