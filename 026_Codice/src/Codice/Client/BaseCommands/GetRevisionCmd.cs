/*
 * Console command that takes one revision spec naming a path, resolves it against the current
 * repository, and passes the file revision to BaseCommandsImpl.GetRevision. Option and usage
 * errors return 1. Specs of the wrong kind or that resolve to nothing go to
 * SpecGenerator.ExceptIncorrectSpec, and directory revisions raise a CmClientException.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class GetRevisionCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETREVISION");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETREVISION");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETREVISION");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                cmdNotifier.NotifyError(error);
                return 1;
            }

            string readArg = cla.ReadArgument();
            // The count stays at zero when no argument was given, which is reported as a usage
            // error.
            if (cla.ArgumentReadCount() == 0)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGenerator = new SpecGenerator();

            BaseRevSpec revSpec = specGenerator.GenRevSpec(false, readArg);
            // The casts to PathUserRevSpec further down depend on this check.
            if (!(revSpec is PathUserRevSpec))
                specGenerator.ExceptIncorrectSpec(readArg);

            ObjectInfo objInfo = new SpecResolver(
                BaseConsoleCmd.GetCurrentRepository()).GetObjectInfoFromSpec(
                    revSpec);

            if (objInfo == null)
            {
                // When the spec names no repository, GetCurrentWorkspace(true) runs before the
                // spec is reported as incorrect.
                if (revSpec.repSpec == null)
                    GetCurrentWorkspace(true);

                specGenerator.ExceptIncorrectSpec(readArg);
            }

            if (!(objInfo is RevisionInfo))
                specGenerator.ExceptIncorrectSpec(readArg);

            RevisionInfo revInfo = objInfo as RevisionInfo;
            
            // Only file revisions can be fetched. A directory raises
            // GET_REVISION_DIRECTORY_NOT_SUPPORTED.
            if (revInfo.Type == EnumRevisionType.enDirectory)
                throw new CmClientException("GET_REVISION_DIRECTORY_NOT_SUPPORTED");

            // The spec's path is normalized with Platform.GetPath, and the spec's own repository,
            // which may be null, is passed along with it.
            string filePath = Platform.GetPath(((PathUserRevSpec)revSpec).path);
            RepositorySpec repSpec = ((PathUserRevSpec)revSpec).repSpec;

            BaseCommandsImpl baseCmd = new BaseCommandsImpl();

            baseCmd.GetRevision(repSpec, filePath, revInfo);

            return 0;
        }
    }
}
