/*
 * Asks the item handler of the repository's server to reassign a changeset to another branch,
 * using the repository, changeset and branch ids. A not-supported-method error from the server
 * becomes a message saying the server version is not compatible. Any other exception is rethrown
 * with a bare throw, so its original stack trace is kept.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public class ChangesetMoveCmdImpl : CmdImpl
    {
        public ChangesetMoveCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        internal void MoveChangeset(
            RepositoryInfo repInfo, ChangesetInfo csetInfo, BranchInfo branchInfo)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            try
            {
                itemHandler.MoveChangeset(csetInfo.RepId, csetInfo.ChangesetId, branchInfo.Id);
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw new Exception(
                        "The targeted server version is not compatible. The selected changesets will not be moved.");
                }

                throw;
            }
        }
    }
}
