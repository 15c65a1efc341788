/*
 * Implements a console command that imports a fast-import stream file into a repository, and
 * creates the repository when it cannot be resolved. Execute validates the options and reads two
 * positional arguments, the repository spec and then the input file. It checks that the file
 * exists and that --madeupdata and --directorydata are not combined, then resolves or creates the
 * repository and passes everything to FastImportCmdImpl.Run. Each validation failure is reported
 * through the command's own notifier and returns exit code 1.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands.FastImport;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class FastImportCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FASTIMPORT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FASTIMPORT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FASTIMPORT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Any option outside this list makes CheckCommandOptions fail, so a new flag read from
            // cla further down must also be added here.
            string[] availableOpts = new string[]
            {
                "--stats",
                "--import-marks",
                "--export-marks",
                "--nodata",
                "--checktrees",
                "--madeupdata",
                "--directorydata",
                "--ignoremissingchangesets",
                "--branchseparator",
                "--mastertomain",
            };

            string error;
            if (!CheckCommandOptions.Check(cla, availableOpts, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }
            FastImportCmdImpl fastImportCmd = new FastImportCmdImpl(notifier);
            // --stats replaces FullImport rather than combining with it, so the run only prints
            // statistics.
            FastImportCmdImpl.Options options = FastImportCmdImpl.Options.FullImport;
            if (cla["--stats"] != null)
            {
                options = FastImportCmdImpl.Options.PrintStats;
            }
            // Positional arguments are read in order: the repository spec first, then the
            // fast-import file.
            string repSpecStr = cla.ReadArgument();
            string inputFile = cla.ReadArgument();

            if (repSpecStr == null || inputFile == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            if (!File.Exists(inputFile))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrInputFileDoesNotExist, inputFile));
                return 1;
            }

            // The two data-source options are mutually exclusive, and giving both is treated as a
            // usage error.
            if (cla["--madeupdata"] != null && cla["--directorydata"] != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGenerator = new SpecGenerator();
            RepositorySpec repSpec = specGenerator.GenRepositorySpec(
                false, repSpecStr);
            if (repSpec == null)
            {
                specGenerator.ExceptIncorrectSpec(repSpecStr);
            }

            // repInfo stays null whenever the lookup throws. A REP_NOT_FOUND key only changes
            // which message is shown, so the block below creates the repository after either
            // branch of the catch.
            RepositoryInfo repInfo = null;
            try
            {
                repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            }
            catch (Exception ex)
            {
                CmException cmException = ex as CmException;
                if (cmException != null && cmException.KeyMessage == "REP_NOT_FOUND")
                {
                    notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMsgCreatingRepository, repSpec.Name));
                }
                else
                {
                    notifier.NotifyError(ex.Message);
                }
            }

            if (repInfo == null)
            {
                RepositoryCmdImpl repCmdImpl = new RepositoryCmdImpl(notifier);
                repInfo = repCmdImpl.CreateRepository(repSpec.Server, repSpec.Name);
            }

            // An absent or empty --branchseparator falls back to "-".
            string branchSeparator = cla["--branchseparator"];
            if (string.IsNullOrEmpty(branchSeparator))
                branchSeparator = "-";

            // --nodata is inverted: the data argument is true unless --nodata is given.
            // --directorydata and the marks options pass their values, or null when absent. The
            // remaining flags pass whether they were supplied.
            fastImportCmd.Run(repInfo, inputFile,
                branchSeparator,
                cla["--import-marks"],
                cla["--export-marks"],
                options,
                cla["--nodata"] == null,
                cla["--checktrees"] != null,
                cla["--madeupdata"] != null,
                cla["--directorydata"],
                cla["--ignoremissingchangesets"] != null,
                cla["--mastertomain"] != null);


            return 0;
        }
    }
}
