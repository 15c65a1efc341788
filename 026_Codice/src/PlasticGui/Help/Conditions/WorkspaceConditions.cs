/*
 * Shared helpers for workspace help conditions. One is a 15-minute freshness test for conditions
 * cached in GuiHelpEvents. Another is an ignore-rule check that turns each expected pattern into a
 * sample path inside the workspace and asks the workspace filter whether that path is ignored. The
 * last compares the timestamps of items-view events.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;

namespace PlasticGui.Help.Conditions
{
    internal static class WorkspaceConditions
    {
        /// <summary>
        /// The condition is out of date when nothing is stored (MinValue) or when more than 15
        /// minutes have passed. For example, if it was stored at 10:00, then 10:16 gives true and
        /// exactly 10:15 gives false.
        /// </summary>
        internal static bool IsOutOfDate(
            string wkPath, string eventName, GuiHelpEvents events, DateTime now)
        {
            DateTime lastEventTimestamp = events.GetWorkspaceConditionLastTimestamp(wkPath, eventName);

            if (lastEventTimestamp == DateTime.MinValue)
                return true;

            return (now - lastEventTimestamp) > UpToDateTimeSpanLimit;
        }

        internal static bool AreAllIgnoredRulesDefined(string wkPath, string[] rules)
        {
            return GetNotDefinedIgnoredRules(wkPath, rules).Count == 0;
        }

        internal static List<string> GetNotDefinedIgnoredRules(
            string wkPath, string[] rules)
        {
            WkIgnoredFilesFilter filter = WkIgnoredFilesFilter.CreateForWorkspace(
                GlobalConfig.Instance, wkPath, true);

            // If the workspace has no ignore rules at all, every expected rule is reported as
            // missing without testing any of them.
            if (!filter.AreRulesDefined())
                return new List<string>(rules);

            var notDefinedRules = new List<string>();

            foreach (string rule in rules)
            {
                bool isNegatedRule = rule.StartsWith("!");

                var simpleRule = isNegatedRule ? rule.Substring(1) : rule;

                string pathToTest = FixDirSeparator(GetPathToTest(wkPath, simpleRule));

                bool result = filter.IsIgnored(pathToTest);

                // A plain rule is defined when its sample path is ignored. A negated rule is
                // defined when its sample path is not ignored.
                if (
                    (!isNegatedRule && result) ||
                    (isNegatedRule && !result))
                    continue;

                notDefinedRules.Add(rule);
            }
            return notDefinedRules;
        }

        internal static object IsWorkspaceUpdatedFromItemsView(GuiHelpEvents events)
        {
            DateTime statusTimestamp = events.GetEventLastTimestamp("items-refresh");
            DateTime updateTimestamp = events.GetEventLastTimestamp("items-update");

            // True only when the last items-update is later than the last items-refresh. The
            // result is returned as object so it can be passed to SecureCondition.
            return updateTimestamp > statusTimestamp;
        }

        static string GetPathToTest(string wkPath, string rule)
        {
            if (rule == RENAMED_PRIVATE_REGEXP)
                return wkPath + TEST_PATH + @"/HumanoidForm.prefab.private.13";

            if (rule == RENAMED_PRIVATE_META_REGEXP)
                return wkPath + TEST_PATH + @"/HumanoidForm.prefab.private.13.meta";

            if (rule.StartsWith("**/"))
                return Path.Combine(wkPath, rule.Substring(3));

            string ruleToTest = rule.StartsWith("*.") ? Guid.NewGuid() + rule.Substring(1) : rule;

            return ruleToTest.StartsWith("/") ? wkPath + ruleToTest : Path.Combine(wkPath, ruleToTest);
        }

        /// <summary>
        /// Patterns and TEST_PATH use forward slashes, so they are converted to the platform
        /// separator before filtering.
        /// </summary>
        static string FixDirSeparator(string path)
        {
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        static readonly TimeSpan UpToDateTimeSpanLimit = new TimeSpan(0, 15, 0);

        const string TEST_PATH = "/src/game/test";
        internal const string RENAMED_PRIVATE_REGEXP = "^*.private.[0-9]+$";
        internal const string RENAMED_PRIVATE_META_REGEXP = "^*.private.[0-9]+.meta$";
    }
}
