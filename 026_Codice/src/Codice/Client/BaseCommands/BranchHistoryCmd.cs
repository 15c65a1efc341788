/*
 * Runs the branch history console command. It validates the options, turns the first argument into
 * a branch spec, resolves the repository and then the branch, asks BranchCmdImpl for the history
 * and hands it to BranchHistoryPrinter for output. Usage problems print the usage text and return
 * 1. An unresolvable repository or a missing branch throws CmException instead. Success returns 0.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class BranchHistoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH_HISTORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_HISTORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_HISTORY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            List<string> DateFormatOpt = new List<string> { "--dateformat" };
            // Registers the list holding --dateformat among the known machine-readable options
            // before the arguments are checked and before ReadMachineReadableOptions reads them.
            KnownCommandOptions.MachineReadable.Add(DateFormatOpt);

            string outMsg;
            if (!CheckCommandOptions.Check(cla, DateFormatOpt, out outMsg))
            {
                notifier.NotifyError(outMsg);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string strDateFormat = cla["--dateformat"];
            ReadMachineReadableOptions(cla);

            // Only the first positional argument is read. When it is absent, the command prints
            // the usage and returns 1.
            string specName = cla.ReadArgument();

            if (specName == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGenerator = new SpecGenerator();
            // A null spec means the text could not be turned into a branch spec, and it is treated
            // as a usage error.
            BranchSpec branchSpec = specGenerator.GenBranchSpec(false, specName);

            if (branchSpec == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }
            
            RepositoryInfo repInfo = null;

            if (branchSpec.repSpec != null)
            {
                repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(branchSpec.repSpec);
            }

            // Falls back to GetCurrentRepository both when the spec names no repository and when
            // the named one does not resolve. NO_REP_FOR_CLIENT_SPEC is thrown only when both give
            // null.
            if (repInfo == null)
            {
                repInfo = GetCurrentRepository();

                if (repInfo == null)
                {
                    // throw an exception due to an unresolved branch spec's repository
                    throw new CmException("NO_REP_FOR_CLIENT_SPEC", specName,
                        "br:/main/task001@rep:default@localhost:8084");
                }
            }

            SpecResolver specResolver = new SpecResolver(repInfo);

            // The spec is resolved against the chosen repository, so a branch spec without a
            // repository part is looked up in the current one.
            BranchInfo branchInfo = (BranchInfo)specResolver.GetObjectInfoFromSpec(branchSpec);

            if (branchInfo == null)
            {
                throw new CmException("DOES_NOT_EXIST", specName);
            }

            BranchCmdImpl cmdImpl = new BranchCmdImpl(notifier);
            var history = cmdImpl.GetBranchHistory(repInfo, branchInfo);

            // The printer receives the repository spec, the raw --dateformat value and the
            // machine-readable flag set by ReadMachineReadableOptions.
            var hprinter = new BranchHistoryPrinter(notifier, history,
                repInfo.GetRepSpec(), strDateFormat, mbMachineReadable);

            hprinter.PrintResults();

            return 0;
        }
    }
}
