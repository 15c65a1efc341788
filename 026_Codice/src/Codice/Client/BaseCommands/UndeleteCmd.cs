/*
 * Console command that restores a revision of a deleted item to a new path in the workspace. It
 * validates options, reads exactly two arguments (a revision spec and a restore path), and
 * resolves the repository and workspace from that path. It then turns the spec into an item id
 * plus a changeset and hands off to UndeleteCmdImpl. Bad arguments return 1; other failures are
 * thrown as exceptions.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class UndeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UNDELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UNDELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UNDELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notif = this;

            string reason;
            if (!CheckCommandOptions.Check(cla, null, out reason))
            {
                notif.NotifyError(reason);
                notif.NotifyError(GetHelp(cla));
                return 1;
            }

            string rev = cla.ReadArgument();
            string restorePath = cla.ReadArgument();

            // The count is checked after both reads, so a missing or an extra argument both lead
            // to the usage message and exit code 1.
            if (cla.ArgumentReadCount() != 2)
            {
                notif.NotifyError(GetUsage(cla));
                return 1;
            }

            // Resolves a relative restore path against the current directory before repository and
            // workspace lookup.
            restorePath = System.IO.Path.GetFullPath(restorePath);

            SpecGenerator specGenerator = new SpecGenerator();

            BaseRevSpec baseRevSpec = specGenerator.GenRevSpec(false, rev);

            // Specs that fail to parse or that are path-based are handed to ExceptIncorrectSpec.
            if (baseRevSpec == null || baseRevSpec is PathBasedRevSpec)
                specGenerator.ExceptIncorrectSpec(rev);

            RepositoryInfo repInfo = BaseConsoleCmd.GetRepositoryFromPath(restorePath);
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(restorePath);

            if (repInfo == null || wkInfo == null)
                throw new CmException("ISNOT_WK", restorePath);

            // A spec that names a repository must name the same one the restore path belongs to.
            if (baseRevSpec.repSpec != null && !repInfo.GetRepSpec().Equals(baseRevSpec.repSpec))
                throw new CmClientException("MUST_BE_ON_SAME_REP", rev, restorePath);

            RevSpec revSpec = ConvertToRevSpec(repInfo, baseRevSpec, rev);

            UndeleteCmdImpl undeleteImpl = new UndeleteCmdImpl(notif);
            undeleteImpl.Undelete(repInfo.GetRepSpec(), wkInfo, revSpec, restorePath);
            return 0;
        }

        /// <summary>
        /// A spec that is already a RevSpec is returned unchanged. Any other spec is resolved
        /// through the repository, and an object that is not a RevisionInfo raises
        /// REVISION_CANT_BE_FOUND.
        /// </summary>
        public static RevSpec ConvertToRevSpec(
            RepositoryInfo repInfo, BaseRevSpec baseRevSpec, string spec)
        {
            if (baseRevSpec is RevSpec)
                return (RevSpec)baseRevSpec;

            SpecResolver resolver = new SpecResolver(repInfo);

            RevisionInfo revInfo = resolver.GetObjectInfoFromSpec(baseRevSpec)
                as RevisionInfo;

            if (revInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", spec);

            return new RevSpec()
            {
                itemId = revInfo.ItemId,
                changesetNumber = revInfo.Changeset
            };
        }
    }
}
