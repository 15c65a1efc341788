/*
 * Indexes the transformer rules of one mount by item id, so a caller can ask whether an item has a
 * move rule and get it.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class TransformerRuleCache
    {
        /// <summary>
        /// Instances are only created through BuildForMount.
        /// </summary>
        TransformerRuleCache()
        {
        }

        internal static TransformerRuleCache BuildForMount(
            IList<ExtendedTransformerRule> rules, MountPointId mountId)
        {
            return new TransformerRuleCache()
            {
                mTransformedCache = BuildTransformedIndex(rules, mountId)
            };
        }

        internal bool TryGetMoveRule(
            object itemId, out TransformerMoveRule mvRule)
        {
            ExtendedTransformerRule extRule;

            if (!mTransformedCache.TryGetValue(itemId, out extRule))
            {
                mvRule = null;
                return false;
            }

            // An indexed rule of another kind gives false and a null mvRule.
            mvRule = extRule.Rule as TransformerMoveRule;
            return mvRule != null;
        }

        static Dictionary<object, ExtendedTransformerRule> BuildTransformedIndex(
            IList<ExtendedTransformerRule> rules,
            MountPointId targetMountId)
        {
            Dictionary<object, ExtendedTransformerRule> result =
                new Dictionary<object, ExtendedTransformerRule>();

            // A null or empty rule list gives an empty index, so every lookup returns false.
            if (rules == null || rules.Count == 0)
                return result;

            foreach (ExtendedTransformerRule rule in rules)
            {
                if (!rule.MountId.Equals(targetMountId))
                    continue;

                // Dictionary.Add throws when two rules for the same mount share an ItemId.
                result.Add(rule.ItemId, rule);
            }

            return result;
        }

        Dictionary<object, ExtendedTransformerRule> mTransformedCache;
    }
}
