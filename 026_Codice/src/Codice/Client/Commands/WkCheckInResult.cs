/*
 * Checkin result with the tree nodes, the created changeset as text and id, a new xlink target and
 * any checkin error; defaults are null, empty text and -1.
 */
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Commands
{
    public class WkCheckInResult : WkTriggerResult
    {
        public WorkspaceTreeNode[] WkTreeNodes = null;
        public string CreatedChangeset = string.Empty;
        public long CreatedChangesetId = -1L;
        public ClientXlink NewXlinkTarget;
        public System.Exception CiError;
    }
}
