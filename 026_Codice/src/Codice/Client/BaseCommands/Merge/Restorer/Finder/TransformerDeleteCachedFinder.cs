/*
 * Records which items Delete transformer rules remove, as a set of item ids per mount id. It
 * answers whether an item of a given mount is deleted. Build is the only way to create one, and a
 * null rule list gives a finder that reports nothing as deleted.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;

namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    internal class TransformerDeleteCachedFinder : ITransformerDeleteFinder
    {
        internal static TransformerDeleteCachedFinder Build(
            IList<ExtendedTransformerRule> rules)
        {
            TransformerDeleteCachedFinder result = new TransformerDeleteCachedFinder();
            result.Initialize(rules);
            return result;
        }

        /// <summary>
        /// Returns false both for a mount with no delete rules and for an item that is not listed.
        /// </summary>
        public bool IsDeleted(MountPointId mountId, object itemId)
        {
            Dictionary<object, object> deletedInfo;

            if (!mDeleted.TryGetValue(mountId, out deletedInfo))
                return false;

            return deletedInfo.ContainsKey(itemId);
        }

        private TransformerDeleteCachedFinder()
        {
        }

        void Initialize(IList<ExtendedTransformerRule> rules)
        {
            if (rules == null)
                return;

            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation != Transformations.Delete)
                    continue;

                AddDelete(rule);
            }
        }

        void AddDelete(ExtendedTransformerRule rule)
        {
            Dictionary<object, object> deletedInfo;

            if (!mDeleted.TryGetValue(rule.MountId, out deletedInfo))
            {
                deletedInfo = new Dictionary<object, object>();
                mDeleted[rule.MountId] = deletedInfo;
            }

            // The dictionary is used as a set and its values are never read. A duplicate rule for
            // the same item collapses into one entry.
            deletedInfo[rule.ItemId] = null;
        }

        Dictionary<MountPointId, Dictionary<object, object>> mDeleted =
            new Dictionary<MountPointId, Dictionary<object, object>>();
    }
}
