/*
 * Runs the admin console command by routing both help text and execution to a subcommand chosen
 * from the next argument, where readonly is the only name recognised. When no subcommand matches,
 * the next argument is sent to a server as a raw admin command, but only if --debug is given;
 * otherwise the usage text is reported as an error. The target server is taken from --server, else
 * from the current repository, else from the client's default server setting.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using CmHelpLocalization = Codice.CM.Common.CmHelpLocalization;

namespace Codice.Client.BaseCommands.Admin
{
    public class AdminCmd : BaseConsoleCmd
    {
        //////////////////// BaseConsoleCmd implementation

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ADMIN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ADMIN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ADMIN");
        }

        /// <summary>
        /// Description, usage and help all repeat the subcommand lookup, so a help request on
        /// "admin readonly" shows the readonly texts combined with these admin texts by
        /// SubCommandHelpBuilder.
        /// </summary>
        public override string GetDescription( CommandLineArguments cla )
        {
            return SubCommandHelpBuilder.GetDescription( SubCommandFactory.
                GetSubCommand( cla, this, CreateSubCommand ), cla, DoGetDescription() );
        }

        public override string GetUsage( CommandLineArguments cla )
        {
            return SubCommandHelpBuilder.GetUsage(SubCommandFactory.
                GetSubCommand( cla, this, CreateSubCommand ), cla,
                DoGetDescription(), DoGetUsage() );
        }

        public override string GetHelp( CommandLineArguments cla )
        {
            return SubCommandHelpBuilder.GetHelp( SubCommandFactory.
                GetSubCommand( cla, this, CreateSubCommand ), cla,
                DoGetDescription(), DoGetUsage(), DoGetHelp() );
        }

        public override int Execute( CommandLineArguments cla )
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd cmd = SubCommandFactory.
                GetSubCommand( cla, this, CreateSubCommand );

            // A matched subcommand takes over the whole execution with the same argument list,
            // which CreateSubCommand has already advanced past the subcommand name.
            if ( cmd != null )
                return cmd.Execute( cla );

            // A raw admin command is sent only when --debug is present; without it an unknown or
            // missing subcommand ends as a usage error.
            if ( cla[ "--debug" ] == null )
            {
                notifier.NotifyError( GetUsage( cla ) );
                return (int) CommandResult.Errors;
            }

            // The next unread argument is passed verbatim as the admin command text, and the
            // server's reply is printed as a normal message.
            string operationString = RunGenericCommand( GetServer( cla ), cla.ReadArgument() );

            notifier.NotifyMessage( operationString );

            return (int) CommandResult.Ok;
        }

        private static BaseConsoleCmd CreateSubCommand( CommandLineArguments cla )
        {
            // The name is peeked rather than read, so an unrecognised word stays in the argument
            // list for the generic path in Execute.
            string commandName = cla.PeekArgument();

            if ( commandName == null )
                return null;

            switch ( commandName )
            {
                case "readonly":
                    // The name is consumed only on a match, so AdminReadonlyCmd reads its own
                    // operation as the next argument.
                    cla.ReadArgument();
                    return new AdminReadonlyCmd();
            }

            return null;
        }

        private static string RunGenericCommand( string server, string command )
        {
            return CmConnection.Get().GetInfoHandler( server ).ExecuteAdminCommand( command );
        }

        /// <summary>
        /// Server precedence is --server first, then the server of the current repository, then the
        /// configured default; for example, with no --server outside any workspace the configured
        /// default is used.
        /// </summary>
        private static string GetServer( CommandLineArguments cla )
        {
            if ( cla[ "--server" ] != null )
                return cla[ "--server" ];

            RepositoryInfo info = GetCurrentRepository();

            if ( info != null )
                return info.Server;

            return ClientConfig.Get().GetDefaultServer();
        }
    }
}
