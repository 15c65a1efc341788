/*
 * Stores help rules in a separate list for each view and picks one help entry for a view from a
 * list of key/value conditions. ForPlastic fills the table through Add, AddGeneral and
 * AddEmptyState, and each of these appends to the list that GetRules returns, so the order of
 * those calls is the order in which rules are tried. GetEntryFromView and GetEntryFromHelpButton
 * both walk that list and stop at the first match. GetEntryFromView skips general rules and
 * entries that are hidden or already shown, while GetEntryFromHelpButton takes any rule that
 * holds. Condition values are found by key with a linear scan and checked by type, so a missing or
 * wrongly typed value matches none of the typed checks.
 */
using System;
using System.Collections.Generic;

namespace PlasticGui.Help
{
    /// <summary>
    /// Picks the help entry a view shows from the conditions calculated for it. Rules are kept per
    /// view in priority order: the first one whose conditions hold wins. General rules always hold
    /// and are only offered when the user presses the help button.
    /// </summary>
    public class GuiHelp
    {
        /// <summary>
        /// Builds the Plastic rule table. Within a view, a specific rule has to be added before a
        /// broader rule that would also hold. For example, moved files and directories together
        /// comes before moved only files, so when both conditions are true the combined entry wins.
        /// </summary>
        public static GuiHelp ForPlastic()
        {
            GuiHelp result = new GuiHelp();

            // Both workspace-explorer empty rules need WorkspaceEmpty to be true and differ only
            // on RepositoryEmpty. If RepositoryEmpty is absent, neither IsTrue nor IsFalse holds,
            // so both rules are passed over.
            result.Add(ViewType.WorkspaceExplorerView, HelpEntry.PlasticWkExplFullEmpty,
                c => IsTrue(c, ConditionKey.RepositoryEmpty) && IsTrue(c, ConditionKey.WorkspaceEmpty));
            result.Add(ViewType.WorkspaceExplorerView, HelpEntry.PlasticWkExplRunUpdate,
                c => IsFalse(c, ConditionKey.RepositoryEmpty) && IsTrue(c, ConditionKey.WorkspaceEmpty));
            result.Add(ViewType.WorkspaceExplorerView, HelpEntry.PlasticWkExplWorkingOnChangeset,
                c => IsTrue(c, ConditionKey.WorkingOnChangeset));
            result.AddGeneral(ViewType.WorkspaceExplorerView, HelpEntry.PlasticWkExplGeneralHelp);

            result.Add(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesMergeInProgress,
                c => IsTrue(c, ConditionKey.PendingChangesMergeInProgress));
            result.Add(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesDotPrivate,
                c => IsTrue(c, ConditionKey.PendingChangesWithDotPrivates));
            result.Add(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesMovedFilesAndDirectories,
                c => IsTrue(c, ConditionKey.PendingChangesWithLocallyMovedFiles) &&
                     IsTrue(c, ConditionKey.PendingChangesWithLocallyMovedDirectories));
            result.Add(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesMovedOnlyFiles,
                c => IsTrue(c, ConditionKey.PendingChangesWithLocallyMovedFiles));
            result.Add(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesMovedOnlyDirectories,
                c => IsTrue(c, ConditionKey.PendingChangesWithLocallyMovedDirectories));
            // This holds only when the checkouts option is present and false; a missing value does
            // not raise the warning.
            result.Add(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesOptionWarningCheckouts,
                c => IsFalse(c, ConditionKey.PendingChangesOptionCheckouts));
            result.AddGeneral(ViewType.PendingChangesView, HelpEntry.PlasticPendingChangesOnboarding);

            result.Add(ViewType.BranchExplorerView, HelpEntry.BrExEmptyRepo,
                c => IsTrue(c, ConditionKey.RepositoryEmpty));
            result.Add(ViewType.BranchExplorerView, HelpEntry.BrExNoDataFound,
                c => IsTrue(c, ConditionKey.BrExNoDataFound));
            result.AddGeneral(ViewType.BranchExplorerView, HelpEntry.BrExGeneralIntro);

            // Each empty-state rule needs ViewItemsCount to be an int equal to zero and
            // FilterEnabled to be present and false, so a list that is empty because of an active
            // filter gets no empty-state entry.
            result.AddEmptyState(ViewType.BranchesView, HelpEntry.PlasticBranchesEmptyState);
            result.AddEmptyState(ViewType.ChangesetsView, HelpEntry.PlasticChangesetsEmptyState);
            result.AddEmptyState(ViewType.LabelsView, HelpEntry.PlasticLabelsEmptyState);
            result.AddEmptyState(ViewType.AttributesView, HelpEntry.PlasticAttributesEmptyState);
            result.AddEmptyState(ViewType.ShelvesView, HelpEntry.PlasticShelvesEmptyState);

            result.AddGeneral(ViewType.LocksView, HelpEntry.PlasticSmartLocksGeneralHelp);
            result.AddGeneral(ViewType.RepositoriesView, HelpEntry.PlasticReposExplained);
            result.AddGeneral(ViewType.WorkspacesView, HelpEntry.PlasticWorkspacesExplained);

            result.AddEmptyState(ViewType.CloudView, HelpEntry.PlasticCloudEmptyOrganization);
            result.AddGeneral(ViewType.CloudView, HelpEntry.PlasticCloudExplained);

            result.Add(ViewType.SyncView, HelpEntry.PlasticSyncDistributedCloudProject,
                c => IsTrue(c, ConditionKey.DistributedCloudProject));
            result.AddGeneral(ViewType.SyncView, HelpEntry.PlasticSyncViewGeneralHelp);

            // Merge rules go from specific to broad. With MergeConflictsCount 3 and no directory
            // conflicts, the conflicts entry is chosen unless an earlier rule held. The
            // zero-conflicts entry is reached only after every earlier merge rule failed.
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeServerSideMergeFinished,
                c => IsTrue(c, ConditionKey.MergeServerSide) &&
                     IsTrue(c, ConditionKey.MergeHasFinished));
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeRecursiveMergeDetected,
                c => IsTrue(c, ConditionKey.RecursiveMerge));
            // IsPositive needs a boxed int above zero, so a count stored as another numeric type
            // such as long does not match.
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeWithDirectoryConflicts,
                c => IsPositive(c, ConditionKey.MergeDirectoryConflictsCount));
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeWithConflicts,
                c => IsPositive(c, ConditionKey.MergeConflictsCount));
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeIncomingFromUpdate,
                c => IsTrue(c, ConditionKey.IncomingChangesFromUpdate));
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeIncomingFromCheckin,
                c => IsTrue(c, ConditionKey.IncomingChangesFromCheckin));
            result.Add(ViewType.MergeView, HelpEntry.PlasticMergeNoConflicts,
                c => IsZero(c, ConditionKey.MergeConflictsCount));
            result.AddGeneral(ViewType.MergeView, HelpEntry.PlasticMergeGeneralHelp);

            result.Add(ViewType.CodeReviewWindow, HelpEntry.CodeReviewWindowWithPendingComments,
                c => IsTrue(c, ConditionKey.CodeReviewWithPendingComments));
            result.AddGeneral(ViewType.CodeReviewWindow, HelpEntry.CodeReviewWindowGeneralHelp);

            return result;
        }

        /// <summary>
        /// The entry to show by itself: the first rule that holds whose entry the user did not
        /// ask to hide and, unless it is a frustration entry, did not see yet today.
        /// </summary>
        public HelpEntry GetEntryFromView(
            ViewType view,
            List<Condition> conditions,
            DateTime utcNow,
            HashSet<HelpEntry> dontShowAgainKeys,
            HashSet<HelpEntry> alreadyShown)
        {
            // GetRules creates and stores an empty list for a view that has none, so a view with
            // no rules gives None and does not throw.
            foreach (Rule rule in GetRules(view))
            {
                // General rules are skipped here, so they can be returned only by the help button.
                if (rule.IsGeneral || !rule.Holds(conditions))
                    continue;

                // A hidden entry does not end the search; the loop goes on to the next rule that
                // holds.
                if (dontShowAgainKeys.Contains(rule.Entry))
                    continue;

                // An entry whose IsFrustration returns true passes this check even if it is in
                // alreadyShown, but the hidden check above still applies to it.
                if (alreadyShown.Contains(rule.Entry) && !rule.Entry.IsFrustration())
                    continue;

                return rule.Entry;
            }

            // Reached when no rule passes every check, including when the view has no rules at
            // all.
            return HelpEntry.None;
        }

        /// <summary>
        /// The entry for the help button: the first rule that holds, general rules included.
        /// </summary>
        public HelpEntry GetEntryFromHelpButton(
            ViewType view,
            List<Condition> conditions,
            DateTime utcNow)
        {
            // No hide or already-shown filter is applied here. In a view whose list ends with a
            // general rule, that rule is returned when nothing earlier holds.
            foreach (Rule rule in GetRules(view))
            {
                if (rule.Holds(conditions))
                    return rule.Entry;
            }

            return HelpEntry.None;
        }

        /// <summary>
        /// Appending gives a rule added later lower priority than every rule already added for the
        /// same view.
        /// </summary>
        void Add(ViewType view, HelpEntry entry, Func<List<Condition>, bool> holds)
        {
            GetRules(view).Add(new Rule(entry, holds, false));
        }

        void AddGeneral(ViewType view, HelpEntry entry)
        {
            // The delegate ignores its input and returns true; the general flag is what lets
            // GetEntryFromView pass over the rule.
            GetRules(view).Add(new Rule(entry, c => true, true));
        }

        void AddEmptyState(ViewType view, HelpEntry entry)
        {
            Add(view, entry, c =>
                IsZero(c, ConditionKey.ViewItemsCount) && IsFalse(c, ConditionKey.FilterEnabled));
        }

        List<Rule> GetRules(ViewType view)
        {
            List<Rule> rules;
            // The new list is stored in the dictionary before it is returned, so items added
            // through the returned list stay in the table.
            if (!mRulesByView.TryGetValue(view, out rules))
            {
                rules = new List<Rule>();
                mRulesByView.Add(view, rules);
            }

            return rules;
        }

        /// <summary>
        /// Returns the value of the first condition whose key matches, so later duplicates are
        /// ignored; null stands for an absent key as well as a stored null.
        /// </summary>
        static object GetValue(List<Condition> conditions, string key)
        {
            foreach (Condition condition in conditions)
            {
                if (condition.Key == key)
                    return condition.Value;
            }

            return null;
        }

        static bool IsTrue(List<Condition> conditions, string key)
        {
            // The as-cast turns null or any non-bool value into a null bool?, which compares
            // unequal to true.
            return GetValue(conditions, key) as bool? == true;
        }

        /// <summary>
        /// A condition that could not be calculated is neither true nor false.
        /// </summary>
        static bool IsFalse(List<Condition> conditions, string key)
        {
            // A value that is not a bool also fails here, so it counts as neither true nor false.
            return GetValue(conditions, key) as bool? == false;
        }

        static bool IsZero(List<Condition> conditions, string key)
        {
            object value = GetValue(conditions, key);
            // The type test guards the unboxing; a missing key or a zero stored as any type other
            // than int returns false.
            return value is int && (int)value == 0;
        }

        static bool IsPositive(List<Condition> conditions, string key)
        {
            object value = GetValue(conditions, key);
            return value is int && (int)value > 0;
        }

        /// <summary>
        /// Pairs an entry with its condition delegate and the general flag; all three are set once
        /// in the constructor.
        /// </summary>
        class Rule
        {
            internal readonly HelpEntry Entry;
            internal readonly bool IsGeneral;

            internal Rule(HelpEntry entry, Func<List<Condition>, bool> holds, bool bIsGeneral)
            {
                Entry = entry;
                mHolds = holds;
                IsGeneral = bIsGeneral;
            }

            internal bool Holds(List<Condition> conditions)
            {
                return mHolds(conditions);
            }

            readonly Func<List<Condition>, bool> mHolds;
        }

        /// <summary>
        /// Holds one list per view; the order within each list is the priority order built by the
        /// Add methods.
        /// </summary>
        readonly Dictionary<ViewType, List<Rule>> mRulesByView =
            new Dictionary<ViewType, List<Rule>>();
    }
}
