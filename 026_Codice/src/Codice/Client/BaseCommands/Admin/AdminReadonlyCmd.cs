/*
 * Handles the admin readonly subcommand, which sends "readonly enter", "readonly leave" or
 * "readonly status" to a server. AdminReadonlyCmd checks the options and arguments (an operation,
 * an optional server and nothing else), fills in a default server, and prints a message before and
 * after calling AdminReadonlyCmdImpl. Each AdminReadonlyCmdImpl method sends one fixed command
 * text through the server's info handler. A not-supported error from the server becomes a
 * CmClientException naming that server, and any other failure is rethrown unchanged.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Admin
{
    internal class AdminReadonlyCmd : BaseConsoleCmd
    {
        //////////////////// BaseConsoleCmd implementation

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ADMIN_READONLY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ADMIN_READONLY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ADMIN_READONLY");
        }

        public override int Execute( CommandLineArguments cla )
        {
            ICmdNotifier notifier = this;

            string errorMessage;

            // Options are validated first, and a failure reports both the specific error and the
            // usage text.
            if ( !CheckCommandOptions.Check( cla, null, out errorMessage ) )
            {
                notifier.NotifyError( errorMessage );
                notifier.NotifyError( GetUsage( cla ) );
                return (int) CommandResult.Errors;
            }

            // The argument count must reach MINIMUM_ARGS_REQUIRED before any argument is read,
            // otherwise only the usage text is reported.
            if ( cla.ArgumentCount() < MINIMUM_ARGS_REQUIRED )
            {
                notifier.NotifyError( GetUsage( cla ) );
                return (int) CommandResult.Errors;
            }

            string operation = cla.ReadArgument();
            string server = cla.ReadArgument();

            // A missing or empty server argument falls back to the current repository's server, or
            // to the configured default.
            if ( String.IsNullOrEmpty( server ) )
                server = GetDefaultServer();

            // Anything after the server argument is rejected, so stray words cause a usage error
            // instead of being ignored.
            if ( cla.ReadArgument() != null )
            {
                notifier.NotifyError( GetUsage( cla ) );
                return (int) CommandResult.Errors;
            }

            // Operations are matched exactly and case-sensitively; any other word falls through to
            // the usage error at the end.
            switch ( operation )
            {
                case "enter":
                    notifier.NotifyMessage( BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AdminReadonlyEntering ) );

                    // If Enter throws, the "entered" message is never printed and the exception
                    // leaves Execute.
                    AdminReadonlyCmdImpl.Enter( server );

                    notifier.NotifyMessage( BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AdminReadonlyEntered ) );

                    return (int) CommandResult.Ok;
                case "leave":
                    notifier.NotifyMessage( BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AdminReadonlyLeaving ) );

                    AdminReadonlyCmdImpl.Leave( server );

                    notifier.NotifyMessage( BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AdminReadonlyLeft ) );

                    return (int) CommandResult.Ok;
                case "status":
                    // Status prints the server's reply text as it is, with no surrounding
                    // messages.
                    notifier.NotifyMessage( AdminReadonlyCmdImpl.GetStatus( server ) );
                    return (int) CommandResult.Ok;
            }

            notifier.NotifyError( GetUsage( cla ) );
            return (int) CommandResult.Errors;
        }

        /// <summary>
        /// Uses the same fallback as AdminCmd.GetServer when --server is absent: the current
        /// repository's server first, then the configured default.
        /// </summary>
        private static string GetDefaultServer()
        {
            RepositoryInfo repInfo = GetCurrentRepository();

            if ( repInfo == null )
                return ClientConfig.Get().GetDefaultServer();

            return repInfo.Server;
        }

        private const int MINIMUM_ARGS_REQUIRED = 3;
    }

    /// <summary>
    /// Each method opens an info handler for the given server and differs only in the command text
    /// it sends.
    /// </summary>
    internal static class AdminReadonlyCmdImpl
    {
        internal static void Enter( string server )
        {
            try
            {
                CmConnection.Get().
                    GetInfoHandler( server ).
                    ExecuteAdminCommand( "readonly enter" );
            }
            catch (Exception ex)
            {
                // Only a not-supported error is turned into the localized
                // ADMIN_READONLY_NOT_SUPPORTED error; "throw;" rethrows every other exception with
                // its original stack trace.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                    throw new CmClientException("ADMIN_READONLY_NOT_SUPPORTED", server);

                throw;
            }
        }

        internal static void Leave( string server )
        {
            try
            {
                CmConnection.Get().
                    GetInfoHandler( server ).
                    ExecuteAdminCommand( "readonly leave" );
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                    throw new CmClientException("ADMIN_READONLY_NOT_SUPPORTED", server);

                throw;
            }
        }

        /// <summary>
        /// Returns the server's reply to "readonly status" unchanged, for the caller to print.
        /// </summary>
        internal static string GetStatus( string server )
        {
            try
            {
                return CmConnection.Get().
                    GetInfoHandler( server ).
                    ExecuteAdminCommand( "readonly status" );
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                    throw new CmClientException("ADMIN_READONLY_NOT_SUPPORTED", server);

                throw;
            }
        }
    }
}
