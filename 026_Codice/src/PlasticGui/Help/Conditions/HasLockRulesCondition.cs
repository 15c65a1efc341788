/*
 * Reports whether the repository has lock rules. The result is true only when the API returns a
 * rule whose text is not empty after trimming.
 */
using Codice.CM.Common;

namespace PlasticGui.Help.Conditions
{
    public static class HasLockRulesCondition
    {
        public static bool Evaluate(
            RepositorySpec repSpec,
            IPlasticAPI api)
        {
            LockRule lockRule = api.GetLockRule(repSpec);

            return lockRule != null && !string.IsNullOrEmpty(lockRule.Rules.Trim());
        }
    }
}
