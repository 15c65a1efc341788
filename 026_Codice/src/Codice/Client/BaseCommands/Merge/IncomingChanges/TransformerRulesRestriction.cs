/*
 * Rejects incoming changes that have conflicts when the workspace defines transformer rules. A
 * null result, no conflicts, or a null or empty rule list each let it return.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    internal static class TransformerRulesRestriction
    {
        internal static void Check(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler,
            MergeResult merges)
        {
            if (merges == null ||
                merges.ResultConflicts == null ||
                merges.ResultConflicts.IsEmpty())
                return;

            // Rules are only read from the tree handler once conflicts are known to exist.
            IList<ExtendedTransformerRule> rules = treeHandler.GetTransformerRules(wkInfo);
            if (rules == null ||
                rules.Count == 0)
                return;

            throw new CmClientException("INCOMING_TANSFORMER_RULES_NOT_SUPPORTED");
        }
    }
}
