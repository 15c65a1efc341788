/*
 * Performs the server-side deletion of a changeset for the delete command. RemoveChangeset
 * resolves the spec to a ChangesetInfo and throws a no-such-changeset error when nothing matches.
 * It then asks the item handler of the spec's server to delete the changeset by repository id and
 * changeset id, and returns that call's success flag.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public class ChangesetDeleteCmdImpl : CmdImpl
    {
        public ChangesetDeleteCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        internal bool RemoveChangeset(ChangesetSpec csetSpec)
        {
            SpecResolver resolver = new SpecResolver();

            ChangesetInfo parsedChangeset = (ChangesetInfo)
                resolver.GetObjectInfoFromSpec(csetSpec);

            if (parsedChangeset == null)
            {
                throw new CmClientException(
                    "CMD_ERROR_NO_SUCH_CHANGESET",
                    csetSpec.csNumber,
                    csetSpec.repSpec.ToString());
            }

            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(csetSpec.repSpec.Server);

            return itemHandler.DeleteChangeset(parsedChangeset.RepId, parsedChangeset.ChangesetId);
        }
    }
}
