/*
 * Creates a trigger from the command line. It reads the type, name and script path as positional
 * arguments plus optional position, filter and server options, builds a TriggerInfo and passes it
 * to Trigger.Create, which validates it and calls the server. On success it prints the position
 * reported back. CheckValidPosition is shared with the delete and edit commands.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TriggerCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            String[] options = new String[] { "--position", "--filter", "--server" };

            cla.DontExpandWildcards();

            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // Positional order is type, name, path. All three are required, and any missing or
            // empty one prints usage and fails.
            string strtype = cla.ReadArgument();
            string name = cla.ReadArgument();
            string path = cla.ReadArgument();

            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(strtype))
            {
                notifier.NotifyError(GetUsage(cla));
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            String filter = cla["--filter"];
            String strPosition = cla["--position"];
            String server = cla["--server"];

            TriggerInfo trigger = new TriggerInfo();
            trigger.Name = name;
            trigger.Path = path;

            // Without --position, the field keeps TriggerInfo's default. An invalid value throws
            // CmClientException from CheckValidPosition instead of returning an error code.
            if (strPosition != null)
                trigger.Position = CheckValidPosition(strPosition);

            if (!TriggerTypeParser.Parse(
                strtype, out trigger.Type, out trigger.EventType))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorNoSuchTypeTrigger, strtype));

                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // A missing filter becomes an empty string rather than null, and a missing server
            // falls back to the workspace's configured server.
            trigger.Filter = (filter != null) ? filter : System.String.Empty;

            if (server == null)
                server = ClientConfig.Get().GetWorkspaceServer();

            return CreateTrigger(notifier, trigger, server);
        }

        /// <summary>
        /// Only CmException is turned into a message and an error code. The printed position is
        /// read from the TriggerInfo returned by Trigger.Create, not from the one sent.
        /// </summary>
        static int CreateTrigger(ICmdNotifier notifier, TriggerInfo info, String server)
        {
            try
            {
                TriggerInfo trigger = Trigger.Create(info, server);

                notifier.NotifyMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMktriggerPosition, trigger.Position));

                return BaseCommandsConstants.EXIT_CODE_OK;
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }
        }

        /// <summary>
        /// Accepts only integers above zero: "3" gives 3. Inputs such as "0", "-2", "abc", null or
        /// a value beyond Int32 range either fail Parse or fail the check, and each ends in
        /// CmClientException with CMD_BAD_POSITION.
        /// </summary>
        internal static int CheckValidPosition(String strposition)
        {
            try
            {
                int position = System.Int32.Parse(strposition);
                if (position > 0)
                    return position;
            }
            catch (System.Exception)
            {
            }
            throw new CmClientException("CMD_BAD_POSITION");
        }
    }
}
