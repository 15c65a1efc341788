/*
 * Implements a console command that replaces the comment of one changeset. Execute checks the
 * options and requires at least four arguments, then reads a changeset spec followed by the new
 * comment text. The spec is parsed against the current repository, and the changeset is fetched
 * from that repository's server either by GUID or by number. ChangesetEditCommentCmdImpl then
 * stores the comment. Option or argument-count errors return 1, and an unknown changeset throws.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class ChangesetEditCommentCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGESET_EDITCOMMENT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGESET_EDITCOMMENT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGESET_EDITCOMMENT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string messageError;

            if (!CheckCommandOptions.Check(cla, null, out messageError))
            {
                notifier.NotifyError(messageError);
                notifier.NotifyError(GetUsage(cla));

                return 1;
            }

            if (cla.ArgumentCount() < 4)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator generator = new SpecGenerator(GetCurrentRepository());

            string csetSpec = cla.ReadArgument();

            ChangesetSpec parsedChangesetSpec =
                generator.GenChangesetSpec(false, csetSpec);

            // Unparsable spec text is handed to ExceptIncorrectSpec together with the original
            // argument.
            if (parsedChangesetSpec == null)
                generator.ExceptIncorrectSpec(csetSpec);

            RepositoryInfo repInfo =
                new SpecResolver(GetCurrentRepository()).
                    GetRepInfo(parsedChangesetSpec.repSpec);

            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(repInfo.Server);

            ChangesetInfo cset;
            // A GUID spec is looked up by its csGuid, and every other spec by its csNumber.
            if (parsedChangesetSpec is GuidChangesetSpec)
                cset = itemHandler.GetChangesetInfo(
                    repInfo.Id, ((GuidChangesetSpec)parsedChangesetSpec).csGuid);
            else
                cset = itemHandler.GetChangesetInfo(
                    repInfo.Id, parsedChangesetSpec.csNumber);

            if (cset == null)
            {
                throw new CmClientException(
                    "CMD_ERROR_NO_SUCH_CHANGESET",
                    parsedChangesetSpec.csNumber,
                    parsedChangesetSpec.repSpec.ToString());
            }

            // The second ReadArgument supplies the comment, so the changeset spec must come before
            // it on the command line.
            new ChangesetEditCommentCmdImpl(notifier).EditChangesetComment(
                repInfo, cset, cla.ReadArgument());
            return 0;
        }
    }
}
