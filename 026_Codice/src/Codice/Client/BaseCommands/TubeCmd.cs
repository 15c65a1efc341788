/*
 * Runs the tube console command. It validates the options and may force the workspace server from
 * --server, then dispatches on the first positional argument. The subcommands store credentials,
 * create or remove tubes, list local or remote sharing, share or unshare repositories, and
 * connect, disconnect or report status. Each subcommand delegates to TubeCmdImpl and reports
 * success through NotifyMessage, while failures come up as exceptions from those calls. Execute
 * returns 1 for bad options or an unknown subcommand and 0 otherwise.
 */
using Codice.Client.BaseCommands.TubeClient;

using Codice.Utils;

using Codice.Client.Common;
using CmCommon = Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TubeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_TUBE");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_TUBE");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_TUBE");
        }
         
        public override int Execute(CommandLineArguments cla)
        {
            TubeCmdOptionsChecker optionsChecker = new TubeCmdOptionsChecker();

            if (!optionsChecker.CheckOptions(cla))
            {
                NotifyWrongArguments(cla, optionsChecker);
                return 1;
            }

            // Forcing the workspace server here makes the workspace-server lookups made later,
            // such as listing local repositories, use the --server value as well.
            if (!string.IsNullOrEmpty(cla["--server"]))
                ClientConfig.Get().SetForcedWorkspaceServer(cla["--server"]);
            
            switch(cla.ReadArgument())
            {
                case "config":
                    ConfigureTube(cla);
                    break;
                case "create":
                    CreateTube(cla);
                    break;
                case "remove":
                    RemoveTube(cla);
                    break;
                case "local":
                    ListLocallySharedRepos(cla);
                    break;
                case "remote":
                    ListRemotelySharedRepos(cla);
                    break;
                case "share":
                    ShareRepository(cla);
                    break;
                case "unshare":
                    UnshareRepository(cla);
                    break;
                case "connect":
                    ConnectTube(cla);
                    break;
                case "disconnect":
                    DisconnectTube(cla);
                    break;
                case "status":
                    GetTubeConnectionStatus(cla);
                    break;
                // An unknown or missing subcommand returns 1 without printing usage, unlike an
                // options failure.
                default:
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// When -t is absent, a fixed relay host is used. The password is one-way ciphered before
        /// the call, so only the ciphered form is stored.
        /// </summary>
        void ConfigureTube(CommandLineArguments cla)
        {
            string userName = cla["-u"];
            string pwd = cla["-p"];
            string releaseTubeServer = cla["-t"];

            if (releaseTubeServer == null)
            {
                releaseTubeServer = "tube.relay.example";
            }

            pwd = CryptoServices.GetOneWayCipherPassword(pwd, Codice.Client.Common.ClientConfig.IsFIPSCompliant());

            TubeCmdImpl.ConfigureTube(GetPlasticServer(cla), userName, pwd, releaseTubeServer);

            NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.SetConfigSucceeded));
        }

        void ListLocallySharedRepos(CommandLineArguments cla)
        {
            TubeCmdListPrinter.PrintLocallySharedRepositories(
                TubeCmdImpl.ListLocallySharedReposGroupedByRepo(
                    GetTubeConfiguration(cla)), this);
        }

        void ListRemotelySharedRepos(CommandLineArguments cla)
        {
            TubeCmdListPrinter.PrintRemotelySharedRepositories(
                TubeCmdImpl.ListRemotellySharedReposWithUser(
                    GetTubeConfiguration(cla)), this);
        }
 
        void CreateTube(CommandLineArguments cla)
        {
            // The tube user is the next positional argument after the subcommand; removing a tube
            // reads it the same way.
            string tubeUser = cla.ReadArgument();

            CmCommon.PlasticTubeConfiguration tubeConfiguration =
                GetTubeConfiguration(cla);

            TubeCmdImpl.MakeTube(GetPlasticServer(cla), tubeConfiguration, tubeUser);

            NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MakeTubeSucceeded),
                tubeUser, tubeConfiguration.UserName));
        }

        void RemoveTube(CommandLineArguments cla)
        {
            string tubeUser = cla.ReadArgument();

            CmCommon.PlasticTubeConfiguration tubeConfiguration =
                GetTubeConfiguration(cla);

            TubeCmdImpl.RemoveTube(GetPlasticServer(cla), tubeConfiguration, tubeUser);

            NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RemoveTubeSucceeded),
                tubeUser, tubeConfiguration.UserName));
        }

        /// <summary>
        /// Uses the stored configuration without the -u and -p overrides, because -u here names the
        /// remote user. Each remaining positional argument is a repository spec that is shared and
        /// reported in turn, so a bad spec stops the loop after the earlier ones were already
        /// shared.
        /// </summary>
        void ShareRepository(CommandLineArguments cla)
        {
            CmCommon.PlasticTubeConfiguration tubeConf =
                TubeConfiguration.GetTubeConfiguration(GetPlasticServer(cla));

            if (tubeConf == null)
                throw new CmCommon.CmException("TUBE_CONF_UNAVAILABLE");

            string remoteUser = cla["-u"];

            AccessType accessType = TubeCmdOptionsChecker.ParseAccessType(cla);

            string repSpec;

            while (( repSpec = cla.ReadArgument() ) != null)
            {
                TubeCmdImpl.ShareRepository(GetRepositorySpec(repSpec), tubeConf, remoteUser, accessType);

                NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShareRepoSucceeded),
                    repSpec));
            }
        }

        /// <summary>
        /// Needs no tube configuration; -u names the tube user whose replication permissions are
        /// set back to None on each listed repository.
        /// </summary>
        void UnshareRepository(CommandLineArguments cla)
        {
            string tubeUser = cla["-u"];

            string repSpec;

            while (( repSpec = cla.ReadArgument() ) != null)
            {
                TubeCmdImpl.UnshareRepository(GetRepositorySpec(repSpec), tubeUser);

                NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UnshareRepoSucceeded),
                    repSpec));
            }
        }

        void ConnectTube(CommandLineArguments cla)
        {
            string server = GetPlasticServer(cla);

            TubeCmdImpl.ConnectToPlasticTube(server);

            NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ConnectTubeSucceeded),
                    server));
        }

        void DisconnectTube(CommandLineArguments cla)
        {
            string server = GetPlasticServer(cla);

            TubeCmdImpl.DisconnectFromPlasticTube(server);

            NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DisconnectTubeSucceeded),
                    server));
        }

        void GetTubeConnectionStatus(CommandLineArguments cla)
        {
            string server = GetPlasticServer(cla);

            if (TubeCmdImpl.IsConnectedToPlasticTube(server))
            {
                NotifyMessage(string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.TubeStatusConnected),
                        server));
                return;
            }

            NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.TubeStatusDisconnected),
                    server));
        }

        /// <summary>
        /// Loads the stored configuration and lets -u and -p override it for this run only. Here -p
        /// takes the same one-way cipher that config stores.
        /// </summary>
        CmCommon.PlasticTubeConfiguration GetTubeConfiguration(CommandLineArguments cla)
        {
            CmCommon.PlasticTubeConfiguration tubeConf =
                Codice.Client.Common.TubeConfiguration.GetTubeConfiguration(GetPlasticServer(cla));

            if (tubeConf == null)
                throw new CmCommon.CmException("TUBE_CONF_UNAVAILABLE");

            if (cla["-u"] != null)
                tubeConf.UserName = cla["-u"];

            if (cla["-p"] != null)
            {
                tubeConf.Password = CryptoServices.GetOneWayCipherPassword(
                    cla["-p"], Codice.Client.Common.ClientConfig.IsFIPSCompliant());
            }

            return tubeConf;
        }

        /// <summary>
        /// --server takes precedence over the configured default server.
        /// </summary>
        string GetPlasticServer(CommandLineArguments cla)
        {
            return cla["--server"] != null ? cla["--server"] : 
                ClientConfig.Get().GetDefaultServer();
        }

        /// <summary>
        /// A spec that cannot be parsed into a repository spec is reported through
        /// ExceptIncorrectSpec.
        /// </summary>
        CmCommon.RepositorySpec GetRepositorySpec(string rep)
        {
            SpecGenerator gen = new SpecGenerator();

            CmCommon.RepositorySpec repSpec = gen.GenRepositorySpec(false, rep);

            if (repSpec == null)
                gen.ExceptIncorrectSpec(rep);

            return repSpec;
        }

        /// <summary>
        /// Prefers the checker's specific error message and falls back to the usage text when it
        /// has none.
        /// </summary>
        void NotifyWrongArguments(CommandLineArguments cla, TubeCmdOptionsChecker optionsChecker)
        {
            string errorMsg = optionsChecker.GetErrorMessage();
            if (errorMsg != null)
            {
                NotifyMessage(errorMsg);

            } else
                NotifyMessage(GetUsage(cla));
        }
    }
}
