/*
 * Prints a repository's main branch through the same query formatter used for branch queries, so
 * --format, --dateformat and --encoding shape the output. The repository comes from an optional
 * positional argument or, when that is absent or empty, from the current repository. The main
 * branch is fetched from that repository's server, wrapped in a one-item list, and printed between
 * the formatter's prefix and suffix. An invalid option prints only the checker's message, without
 * the usage text.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class BranchShowMainCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                       "CMD_DESCRIPTION_BRANCH_SHOWMAIN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_SHOWMAIN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_SHOWMAIN");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier writer = this;

            string[] allowedArguments = new string[]
            {
                "--format",

                "--dateformat",

                "--encoding"
            };

            string error;
            if (!CheckCommandOptions.Check(cla, allowedArguments, out error))
            {
                writer.NotifyError(error);
                return 1;
            }

            string format = cla["--format"];
            string dateFormat = cla["--dateformat"];
            string encoding = cla["--encoding"];

            // Missing and empty arguments are treated alike and both fall back to the current
            // repository.
            string destinationRepos = cla.ReadArgument();

            RepositorySpec repSpec =
                string.IsNullOrEmpty(destinationRepos) ?
                GetCurrentRepositositorySpec() :
                GetDestinationRepositorySpec(destinationRepos);

            // Returns 1 without printing anything from this method.
            if (repSpec == null)
                return 1;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            BranchInfo mainBranchInfo = CmConnection.Get().GetBranchHandler(
                repInfo.Server).GetMainBranch(repInfo.Id);

            // Turns the --encoding text, possibly null, into the Encoding the formatter writes
            // with.
            System.Text.Encoding asEncoding = XmlOutputSerializer.GetEncoding(encoding);
            QueryFormatter queryFormatter = new QueryFormatter(
                writer, EnumQueryObjectType.Branch, format, dateFormat, null, asEncoding);

            // Prefix, result and suffix must come in this order so the formatter's wrapper
            // surrounds the single branch row.
            queryFormatter.PrintPreffix();

            // The formatter prints a list, so the single main branch is wrapped in a one-item
            // list.
            List<BranchInfo> branches = new List<BranchInfo>();
            branches.Add(mainBranchInfo);

            queryFormatter.PrintQueryResult(repInfo, null, branches);

            queryFormatter.PrintSuffixAndDump();

            return 0;
        }

        /// <summary>
        /// Yields null when there is no current repository, which Execute turns into exit code 1.
        /// </summary>
        RepositorySpec GetCurrentRepositositorySpec()
        {
            RepositoryInfo repInfo = GetCurrentRepository();
            if (repInfo == null)
                return null;

            return repInfo.GetRepSpec();
        }

        /// <summary>
        /// Parses the argument as a repository spec; when parsing fails, ExceptIncorrectSpec is
        /// called, and null is returned only if that call returns.
        /// </summary>
        static RepositorySpec GetDestinationRepositorySpec(string dstrepos)
        {
            SpecGenerator generator = new SpecGenerator();
            RepositorySpec repspec = generator.GenRepositorySpec(false, dstrepos);
            if ( repspec != null )
                return repspec;

            generator.ExceptIncorrectSpec(dstrepos);
            return null;
        }
    }
}
