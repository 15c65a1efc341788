/*
 * Finds the first rule, in list order, that sits at or below a given cm path. A rule matches if
 * its own path lies in that path or, for move rules only, if its destination does. MakeRoot rules
 * are never matched, and the result is null when no rule qualifies.
 */
using System.Collections.Generic;

using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
    public static class TransformerRuleFinder
    {
        public static ExtendedTransformerRule GetRuleInsidePath(
            string cmPath,
            IList<ExtendedTransformerRule> rules)
        {
            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation == Transformations.MakeRoot)
                    continue;

                if (WorkspacePath.InCmPath(rule.Rule.Path, cmPath))
                    return rule;

                // Only move rules have a destination to test, so any other rule whose path did not
                // match is skipped.
                if (rule.Rule.Transformation != Transformations.Move)
                    continue;

                if (WorkspacePath.InCmPath(
                    ((TransformerMoveRule)rule.Rule).Destination, cmPath))
                {
                    return rule;
                }
            }

            return null;
        }
    }
}
