/*
 * Stores expansion rules from XlinkBranchExpander in the client xlink of one changed node. The
 * node's rule list is replaced with the list returned by WorkingExpansionRuleSetter for the new
 * rule.
 */
using Codice.Client.Commands.Tree;
using Codice.Client.Common.Xlinks;

using CmnExpansionRule = Codice.CM.Common.Tree.ExpansionRule;
using XlinkBranchExpander = Codice.Client.Common.Xlinks.XlinkBranchExpander;

namespace Codice.Client.GameUI.Checkin
{
    internal class XlinkRulesUpdater : XlinkBranchExpander.IExpansionRulesUpdater
    {
        internal XlinkRulesUpdater(TreeChangedNode xlinkNode)
        {
            mXlinkNode = xlinkNode;
        }

        public void UpdateExpansionRule(string xlinkCmPath, CmnExpansionRule newRule)
        {
            mXlinkNode.ClientXLink.ExpansionRules =
                WorkingExpansionRuleSetter.SetWorkingExpansionRule(
                    mXlinkNode.ClientXLink.ExpansionRules, newRule);
        }

        TreeChangedNode mXlinkNode;
    }
}
