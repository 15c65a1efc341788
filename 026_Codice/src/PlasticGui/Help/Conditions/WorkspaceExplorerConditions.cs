/*
 * Collects the workspace explorer's help conditions as key/value pairs. Most are evaluated through
 * SecureCondition, so a failing check is left out instead of ending the list. Checks on the API
 * and the repository run first, then the event-based and cached workspace-type checks using the
 * current UTC time.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.Help.Conditions
{
    public static class WorkspaceExplorerConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events,
            WorkspaceInfo wkInfo,
            IPlasticAPI api)
        {
            List<Condition> result = new List<Condition>();

            // Resolved once, outside SecureCondition, and shared by the repository-empty and
            // lockrules checks. If it throws, Get itself throws.
            RepositorySpec repSpec = api.GetRepositorySpec(wkInfo);

            SecureCondition.Add(
                "working-on-changeset",
                () => IsWorkingOnChangesetCondition.Evaluate(wkInfo, api),
                result);

            SecureCondition.Add(
                "workspace-gluon",
                () => api.IsGluonWorkspace(wkInfo),
                result);

            SecureCondition.Add(
                "workspace-empty",
                () => IsEmptyWorkspaceCondition.Evaluate(wkInfo.ClientPath),
                result);

            SecureCondition.Add(
                "repository-empty",
                () => IsEmptyRepositoryCondition.Evaluate(wkInfo, repSpec, api),
                result);

            SecureCondition.Add(
                "workspace-controlled-content",
                () => WorkspaceHasControlledContentsCondition.Evaluate(wkInfo, api),
                result);

            // Added directly rather than through SecureCondition, so an exception from
            // GetEventCount reaches the caller.
            result.Add(new Condition(
                "wkexpl-checkouts-count",
                events.GetEventCount(
                    "items-checkout")));

            SecureCondition.Add(
                "lockrules",
                () => HasLockRulesCondition.Evaluate(repSpec, api),
                result);

            // The same UtcNow value is both compared in IsOutOfDate and stored with freshly cached
            // answers.
            AddConditionsFromEvents(
                events, wkInfo.ClientPath, DateTime.UtcNow, result);

            return result;
        }

        static void AddConditionsFromEvents(
            GuiHelpEvents events,
            string wkPath,
            DateTime now,
            List<Condition> result)
        {
            SecureCondition.Add(
                "workspace-is-updated-from-items-view",
                () => WorkspaceConditions.IsWorkspaceUpdatedFromItemsView(events),
                result);

            SecureCondition.Add(
                "workspace-unity",
                () => UnityConditions.IsUnityWorkspace(wkPath, events, now),
                result);

            SecureCondition.Add(
                "ignorerules-unity",
                () => UnityConditions.AreAllIgnoredRulesDefined(wkPath, events, now),
                result);

            SecureCondition.Add(
                "workspace-visualstudio",
                () => VisualStudioConditions.IsVisualStudioWorkspace(wkPath, events, now),
                result);

            SecureCondition.Add(
                "ignorerules-visualstudio",
                () => VisualStudioConditions.AreAllIgnoredRulesDefined(wkPath, events, now),
                result);
        }
    }
}
