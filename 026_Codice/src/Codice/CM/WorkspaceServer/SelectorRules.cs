/*
 * Expands a workspace selector into per-repository lists of resolved rules and answers which rule
 * governs a given path. The constructor looks up each repository through SelectorHandler. It turns
 * every item into an ExpandedSelectorRule by shelve, branch or label, and keeps a repository's
 * list only when that list ends up non-empty. GetMainSelectorRule then picks the first list whose
 * lead rule's mount path matches and returns that lead rule. Server lookups happen only in the
 * constructor; later queries read the stored lists.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.LogWrapper;
using Codice.Utils;

using ItemSelector = Codice.CM.Common.Selectors.ItemSelector;

namespace Codice.CM.WorkspaceServer
{
    internal class SelectorRules
    {
        internal SelectorRules(WorkspaceSelector selector, SelectorFlags flags)
        {
            foreach (RepositorySelector repselector in selector.Selectors)
            {
                List<SelectorRuleData> rulesPerRepository = new List<SelectorRuleData>();

                RepositoryInfo repInfo = SelectorHandler.Get()
                    .GetSelectorRepository(repselector.name);

                if (repInfo == null) // Do not fail if dst and selector mismatch
                    continue;

                foreach (ItemSelector item in repselector.items)
                {
                    // The label is looked up before the item kind is chosen, so it is fetched even
                    // when the item also names a shelve or branch; the list then holds one entry,
                    // which is null if no label by that name was found.
                    List<MarkerInfo> marker = null;

                    if (item.label != null)
                    {
                        IMarkerHandler markerhandler = CmConnection.Get().GetMarkerHandler(repInfo.Server);
                        MarkerInfo markInfo = markerhandler.GetMarkerInfoByName(repInfo.Id, item.label.name);
                        marker = new List<MarkerInfo>();
                        marker.Add(markInfo);
                    }

                    // Shelve wins over branch, and branch wins over label. A shelve rule has no
                    // branch, and its changeset text is the shelve name with a leading minus, e.g.
                    // shelve "s1" gives "-s1".
                    if (item.shelve != null)
                    {
                        ExpandedSelectorRule newRecord = new ExpandedSelectorRule(repInfo, repselector.mount,
                        null, "-" + item.shelve.name);
                        rulesPerRepository.Add(new SelectorRuleData(newRecord));
                    }
                    else if (item.branch != null)
                    {
                        IBranchHandler brhandler = CmConnection.Get().GetBranchHandler(repInfo.Server);
                        BranchInfo branch = brhandler.GetBranchInfoByName(repInfo.Id, item.branch.name);
                        // An unknown branch name drops just this item; the repository's other
                        // items are still expanded.
                        if (branch == null)
                            continue;
                        ExpandedSelectorRule newRecord = new ExpandedSelectorRule(repInfo, repselector.mount,
                        branch, item.branch.changeset);
                        rulesPerRepository.Add(new SelectorRuleData(newRecord));
                    }
                    else if (marker != null)
                    {
                        MarkerInfo mark = marker[0];
                        // A missing label throws only here, when neither a shelve nor a branch was
                        // given. The label's changeset number becomes the rule's text, e.g. 42
                        // gives "42".
                        if (mark == null)
                        {
                            throw new CmException("LB_NOT_FOUND", item.label.name);
                        }
                        ExpandedSelectorRule newRecord = new ExpandedSelectorRule(repInfo, repselector.mount,
                            null, mark.Changeset.ToString());
                        rulesPerRepository.Add(new SelectorRuleData(newRecord));
                    }
                }

                // Repositories with no usable items are left out, which keeps rules[0] in
                // GetSelectorRules valid for every stored list.
                if (rulesPerRepository.Count == 0)
                    continue;

                mSelectorRepositoryRules.Add(rulesPerRepository);
            }
        }

        /// <summary>
        /// Returns the first rule of the repository chosen by GetSelectorRules, or null when no
        /// repository matches cmpath.
        /// </summary>
        internal ExpandedSelectorRule GetMainSelectorRule(string cmpath)
        {
            List<SelectorRuleData> rules = GetSelectorRules(cmpath);
            if (rules == null || rules.Count == 0)
                return null;
            return rules[0].mRule;
        }

        /// <summary>
        /// Lists are tried in selector order and the first match wins. A lead rule with no mount
        /// path matches any path; otherwise WorkspacePath.InCmPath must accept cmPath against that
        /// mount path. No match gives an empty list, never null.
        /// </summary>
        List<SelectorRuleData> GetSelectorRules(string cmPath)
        {
            foreach (List<SelectorRuleData> rules in mSelectorRepositoryRules)
            {
                SelectorRuleData datamain = rules[0];
                if (datamain == null || datamain.mRule == null)
                    continue;

                if (IsEmpty(datamain.mRule.mountpath))
                {
                    return rules;
                }

                if (WorkspacePath.InCmPath(cmPath, datamain.mRule.mountpath))
                {
                    return rules;
                }
            }
            return new List<SelectorRuleData>();
        }

        bool IsEmpty(string s)
        {
            return s == null || s == string.Empty;
        }
        /// <summary>
        /// Holds one list per selector repository that produced at least one rule, in selector
        /// order.
        /// </summary>
        List<List<SelectorRuleData>> mSelectorRepositoryRules = new List<List<SelectorRuleData>>();
    }

    internal class SelectorRuleData
    {
        internal SelectorRuleData(ExpandedSelectorRule rule)
        {
            mRule = rule;
        }

        internal ExpandedSelectorRule mRule;
    }

    internal class ExpandedSelectorRule
    {
        internal RepositoryInfo repInfo;
        internal BranchInfo branch;
        internal string mountpath = string.Empty;
        internal string changeset = string.Empty;

        internal ExpandedSelectorRule(RepositoryInfo repInfo, string mountpath,
            BranchInfo brInfo, string changeset)
        {
            this.repInfo = repInfo;
            this.mountpath = mountpath;
            this.branch = brInfo;
            // The changeset keeps string.Empty when null is passed, so a branch item without a
            // changeset yields an empty string rather than null.
            if (changeset != null)
            {
                this.changeset = changeset;
            }
        }
    }
}
