/*
 * Removes a leading "$workspace" variable from a cloaked rule and keeps a leading '!' negation.
 * For example, "$workspace/bin" becomes "/bin" and "!$workspace/bin" becomes "!/bin"; other rules
 * come back unchanged.
 */
namespace Codice.Client.BaseCommands.Filters
{
    public static class CloakedRuleCleaner
    {
        public static string CleanCloakedRule(string rule)
        {
            if (rule.Length < WORKSPACE_CHANGE_ITEM_VAR_NAME.Length)
                return rule;

            if (rule[0] == '!')
            {
                // After the '!', the token needs ten characters, so the rule must be at least
                // eleven long; this check also keeps the IndexOf range below inside the string.
                if (rule.Length <= WORKSPACE_CHANGE_ITEM_VAR_NAME.Length)
                    return rule;

                if (rule.IndexOf(WORKSPACE_CHANGE_ITEM_VAR_NAME, 1, WORKSPACE_CHANGE_ITEM_VAR_NAME.Length) == 1)
                {
                    return '!' + rule.Substring(WORKSPACE_CHANGE_ITEM_VAR_NAME.Length + 1);
                }

                return rule;
            }

            // A rule that is exactly "$workspace" becomes an empty string.
            if (rule.StartsWith(WORKSPACE_CHANGE_ITEM_VAR_NAME))
                return rule.Substring(WORKSPACE_CHANGE_ITEM_VAR_NAME.Length);

            return rule;
        }

        const string WORKSPACE_CHANGE_ITEM_VAR_NAME = "$workspace";
    }
}
