/*
 * Adds a new expansion rule to the wrapped xlink's own rule set when the branch expander reports
 * one. A rule already present leaves the set untouched. Otherwise the set is replaced with the
 * result of WorkingExpansionRuleSetter, so the change lands on the xlink object passed to the
 * constructor.
 */
using Codice.Client.Common.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    internal class XlinkRulesUpdater : XlinkBranchExpander.IExpansionRulesUpdater
    {
        internal XlinkRulesUpdater(Xlink xlink)
        {
            mXlink = xlink;
        }

        void XlinkBranchExpander.IExpansionRulesUpdater.UpdateExpansionRule(
            string xlinkCmPath, ExpansionRule newRule)
        {
            if (WorkingExpansionRuleSetter.ContainsExpansionRule(mXlink.ExpansionRules, newRule))
                return;

            mXlink.ExpansionRules = WorkingExpansionRuleSetter.SetWorkingExpansionRule(
                mXlink.ExpansionRules, newRule);
        }

        Xlink mXlink;
    }
}
