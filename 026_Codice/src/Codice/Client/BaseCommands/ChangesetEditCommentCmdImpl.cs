/*
 * Stores a new changeset comment on the server, then passes the changeset id and the comment to
 * UpdateChangeRequestsAppliedInChangeset. A null comment is saved as an empty string, but the
 * helper receives the argument unchanged.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public class ChangesetEditCommentCmdImpl : CmdImpl
    {
        public ChangesetEditCommentCmdImpl(ICmdNotifier cmdNotifier) : base(cmdNotifier) { }

        internal void EditChangesetComment(RepositoryInfo repInfo, ChangesetInfo cset, string newComment)
        {
            IItemHandler repoHandler = CmConnection.Get().GetItemHandler(repInfo.Server);
            cset.Comment = newComment ?? string.Empty;
            repoHandler.UpdateObject(repInfo.Id, cset);

            UpdateChangeRequestsAppliedInChangeset.Update(repInfo, cset.ChangesetId, newComment);
        }
    }
}
