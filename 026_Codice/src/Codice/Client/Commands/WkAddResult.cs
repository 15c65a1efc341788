/*
 * Add result with skipped per-item errors, starting empty, and the added workspace tree nodes,
 * alongside the base trigger messages.
 */
using System.Collections.Generic;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Commands
{
    public class WkAddResult : WkTriggerResult
    {
        public List<ItemError> SkippedErrors = new List<ItemError>();
        public AddWorkspaceTreeNode[] AddWkTreeNode;
    }
}
