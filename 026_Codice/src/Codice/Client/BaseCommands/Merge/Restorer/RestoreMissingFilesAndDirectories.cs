/*
 * Entry point that restores missing or cloaked items after a merge. It skips empty merges, builds
 * the workspace cloak filter and reads the transformer rules, and then decides whether restoring
 * is needed at all. If it is, it builds a missing finder and hands it to a MissingLoader, which
 * does the loading and downloading.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    public static class RestoreMissingFilesAndDirectories
    {
        public static void Restore(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler,
            MountPointWithPath mount,
            MergeResult merges)
        {
            if (IsEmptyMerge(merges))
                return;

            WkCloakedFilesFilter cloakedFilter = WkCloakedFilesFilter.CreateForWorkspace(
                GlobalConfig.Instance, wkInfo.ClientPath, true);

            IList<ExtendedTransformerRule> rules = treeHandler.GetTransformerRules(wkInfo);

            // A null rule list is replaced with an empty one, so the checks below can iterate it
            // directly.
            if (rules == null)
                rules = new List<ExtendedTransformerRule>();

            if (!IsRestorationNeeded(
                wkInfo, treeHandler, mount.Id, merges, cloakedFilter, rules))
                return;

            IMissingFinder missingFinder = MissingFinder.Build(
                wkInfo, mount, merges, rules, cloakedFilter, treeHandler);

            MissingLoader missingLoader = new MissingLoader(
                wkInfo, treeHandler, missingFinder, cloakedFilter);

            missingLoader.LoadMissingItems(mount, merges);
        }

        static bool IsEmptyMerge(MergeResult merges)
        {
            return merges == null ||
                merges.ResultConflicts == null ||
                merges.ResultConflicts.IsEmpty();
        }

        static bool IsRestorationNeeded(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            MountPointId mountId,
            MergeResult merges,
            WkCloakedFilesFilter cloakedFilter,
            IList<ExtendedTransformerRule> transformerRules)
        {
            // Restoring is needed when cloak rules apply to the workspace root; otherwise it
            // depends on Delete transformer rules.
            if (cloakedFilter.AreRulesDefinedForPath(wkInfo.ClientPath))
                return true;

            if (!ContainsDeleteRules(transformerRules))
                return false;

            if (!AreDeletedItemsInvolvedOnMerge(
                wkInfo, wkTreeHandler, mountId, merges, transformerRules))
            {
                return false;
            }

            // Can throw MERGE_RESTORER_DELETED_PATH_IN_USE when a Move rule targets a deleted
            // path.
            CheckDeletedPathInUseRestriction(transformerRules);

            return true;
        }

        /// <summary>
        /// The scan stops at the first Delete rule, so a MakeRoot or unknown rule listed after it
        /// is not reported; Move rules are skipped, and a MakeRoot or any other transformation met
        /// first throws NotSupportedException.
        /// </summary>
        static bool ContainsDeleteRules(IList<ExtendedTransformerRule> rules)
        {
            if (rules == null)
                return false;

            foreach (ExtendedTransformerRule rule in rules)
            {
                switch (rule.Rule.Transformation)
                {
                    case Transformations.Delete:
                        return true;

                    case Transformations.MakeRoot:
                        throw new System.NotSupportedException(
                            "Merge operation with a make root rule is not supported");

                    case Transformations.Move:
                        continue;

                    default:
                        throw new System.NotSupportedException(
                            string.Format("Not supported rule: {0}", rule));
                }
            }

            return false;
        }

        /// <summary>
        /// Restoring is needed if items deleted by the rules are already loaded, or if not all
        /// merged items are loaded.
        /// </summary>
        static bool AreDeletedItemsInvolvedOnMerge(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            MountPointId mountId,
            MergeResult merges,
            IList<ExtendedTransformerRule> rules)
        {
            TransformerLoadedChecker loadedChecker = new TransformerLoadedChecker(
                wkInfo, wkTreeHandler,
                new MountPointCachedFinder(wkInfo, wkTreeHandler));

            if (loadedChecker.AreTransformerDeletedAlreadyLoaded(rules))
                return true;

            return !loadedChecker.AreMergedItemsLoaded(
                mountId, merges);
        }

        /// <summary>
        /// Delete rules are indexed by path with the platform path comparer as they are met, so
        /// only Delete rules listed before a Move are checked against its destination. A Move whose
        /// destination equals such a path throws with both rules.
        /// </summary>
        static void CheckDeletedPathInUseRestriction(IList<ExtendedTransformerRule> rules)
        {
            Dictionary<string, ExtendedTransformerRule> deletedRules =
                new Dictionary<string, ExtendedTransformerRule>(
                    PathHelper.GetPathComparer());

            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation == Transformations.Delete)
                {
                    deletedRules.Add(rule.Rule.Path, rule);
                    continue;
                }

                if (rule.Rule.Transformation != Transformations.Move)
                    continue;

                string movedCloakedPath = ((TransformerMoveRule)rule.Rule).Destination;

                ExtendedTransformerRule movedRule;
                if (!deletedRules.TryGetValue(movedCloakedPath, out movedRule))
                    continue;

                throw new CmClientException(
                    "MERGE_RESTORER_DELETED_PATH_IN_USE",
                    new object[] { movedRule.Rule, rule.Rule });
            }
        }
    }
}
