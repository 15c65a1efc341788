/*
 * Immutable pair of a lock rule text and a bool result, both set once by the constructor.
 */
namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    public class LockRuleData
    {
        public readonly string Rule;
        public readonly bool Result;

        public LockRuleData(string rule, bool result)
        {
            Rule = rule;
            Result = result;
        }
    }
}
