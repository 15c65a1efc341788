/*
 * Decides whether any locally moved item touches one of the workspace's transformer rules. It
 * loads the rules and the moved changes found by a workspace status run with FindMoved, converts
 * each moved path to a repository path, and tests it against every rule. Move rules are tested by
 * source and destination, Delete rules by path, and MakeRoot rules never match. A null or empty
 * input yields false, and the two loaders are virtual so subclasses can supply their own rules and
 * changes.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Update.UpdateMerge
{
    public class MovedTransfomerRuleChecker
    {
        protected internal MovedTransfomerRuleChecker(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public bool IsSomeTransformerRuleMoved()
        {
            if (!mbInitialized)
                mbThereAreMovedRules = AreThereMovedRules();

            return mbThereAreMovedRules;
        }

        protected virtual IList<ExtendedTransformerRule>
            GetTransformerRules()
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetTransformerRules(mWkInfo);
        }

        /// <summary>
        /// Runs a status search for moved items with default matching options and returns its
        /// change list. A null or empty list is treated as no moves by the caller.
        /// </summary>
        protected virtual IList<ChangeInfo> GetMovedChanges()
        {
            WorkspaceStatusCmdImpl workspaceStatus = new WorkspaceStatusCmdImpl(null);

            WorkspaceStatusResult result = workspaceStatus.GetChanges(
                mWkInfo, WorkspaceStatusOptions.FindMoved,
                new MovedMatchingOptions());

            return result.Changes;
        }

        bool AreThereMovedRules()
        {
            IList<Codice.Client.Commands.TransformerRule.ExtendedTransformerRule> loadedRules = GetTransformerRules();

            // Rules are checked first, so when no rules are defined the workspace status search is
            // skipped.
            if (loadedRules == null || loadedRules.Count == 0)
                return false;

            IList<ChangeInfo> movedChanges = GetMovedChanges();
            if (movedChanges == null || movedChanges.Count == 0)
                return false;

            return AreThereMovedRules(loadedRules, movedChanges);
        }

        bool AreThereMovedRules(
            IList<Codice.Client.Commands.TransformerRule.ExtendedTransformerRule> rules, IList<ChangeInfo> moved)
        {
            // Returns at the first moved change that matches any rule. Example: with moved changes
            // A and B and rules R1 and R2, A is tested against R1 and then R2, and B is tested
            // only if neither rule matched A.
            foreach (ChangeInfo mv in moved)
            {
                if (AreThereMovedRules(rules, mv))
                    return true;
            }

            return false;
        }

        bool AreThereMovedRules(IList<Codice.Client.Commands.TransformerRule.ExtendedTransformerRule> rules, ChangeInfo mv)
        {
            // Rule paths are compared as repository paths, so the moved path is converted using
            // the workspace's client path before the rules are tested.
            string cmPath = WorkspacePath.ClientToCM(mv.Path, mWkInfo.ClientPath);

            foreach (Codice.Client.Commands.TransformerRule.ExtendedTransformerRule rule in rules)
            {
                if (IsMovedRule(rule, cmPath))
                    return true;
            }

            return false;
        }

        bool IsMovedRule(Codice.Client.Commands.TransformerRule.ExtendedTransformerRule rule, string dstCmPath)
        {
            // Each transformation kind is handled explicitly; any other kind throws
            // NotSupportedException.
            switch (rule.Rule.Transformation)
            {
                case Codice.Client.Commands.TransformerRule.Transformations.MakeRoot:
                    return false;

                case Codice.Client.Commands.TransformerRule.Transformations.Delete:
                    return WorkspacePath.InCmPath(rule.Rule.Path, dstCmPath);

                case Codice.Client.Commands.TransformerRule.Transformations.Move:
                    if (WorkspacePath.InCmPath(rule.Rule.Path, dstCmPath))
                        return true;

                    // For a Move rule, the cast to TransformerMoveRule gives the destination path.
                    // A moved item under either the rule's path or its destination counts, as
                    // judged by WorkspacePath.InCmPath.
                    return WorkspacePath.InCmPath(
                        ((TransformerMoveRule)rule.Rule).Destination, dstCmPath);

                default:
                    throw new NotSupportedException(string.Format(
                        "Not suppoted rule '{0}'", rule.Rule));
            }
        }

        bool mbInitialized = false;
        bool mbThereAreMovedRules = false;
        WorkspaceInfo mWkInfo;
    }
}
