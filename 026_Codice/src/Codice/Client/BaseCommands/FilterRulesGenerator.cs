/*
 * Turns a list of selected paths into filter pattern lines. Each path becomes one rule: by
 * extension, by workspace-relative path, or by file name. The rule gets a '!' prefix unless the
 * operation is Add. Paths that yield no rule are dropped, and duplicate rules are removed while
 * first-seen order is kept.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class FilterRulesGenerator
    {
        public static string[] GenerateRules(
            List<string> paths,
            string workspacePath,
            FilterActions filterAction,
            FilterOperationType operationType)
        {
            List<string> rules = new List<string>();

            foreach (string path in paths)
            {
                string rule = GenerateRule(path, workspacePath, filterAction, operationType);

                if (rule == null)
                    continue;

                rules.Add(rule);
            }

            // Different paths can give identical rules; for example, a.txt and b.txt by extension
            // both give "*.txt", which is kept once.
            rules = RemoveDuplicates(rules);

            return rules.ToArray();
        }

        /// <summary>
        /// The linear Contains scan keeps the first occurrence of each rule at its original
        /// position.
        /// </summary>
        static List<string> RemoveDuplicates(List<string> src)
        {
            List<string> result = new List<string>();

            foreach(string s in src)
            {
                if (result.Contains(s))
                    continue;

                result.Add(s);
            }

            return result;
        }

        static string GenerateRule(
            string path,
            string workspacePath,
            FilterActions filterAction,
            FilterOperationType operationType)
        {
            switch(filterAction)
            {
                case FilterActions.ByExtension:
                    return GetRulesByExtension(path, operationType);
                case FilterActions.ByFullPath:
                    return GetRuleByFullPath(path, workspacePath, operationType);
                case FilterActions.ByName:
                    return GetRulesByName(path, operationType);
                default:
                    // Any other action gives null, which GenerateRules skips.
                    return null;
            }
        }

        static string GetRulesByExtension(
            string path, FilterOperationType operationType)
        {
            string ext = Path.GetExtension(path);

            // A path without an extension, such as "Makefile", produces no rule.
            if (ext == null || ext == string.Empty)
                return null;

            // For example, "/wk/src/a.cs" gives "*.cs" for Add and "!*.cs" otherwise.
            return PrefixedRule("*" + ext, operationType);
        }

        static string GetRuleByFullPath(
            string path, string workspacePath, FilterOperationType operationType)
        {
            CmAssert.AssertIsNotNull(path);

            // Every occurrence of the workspace path is removed, not only a leading one, and then
            // backslashes become slashes. For example, workspace "C:\wk" and path "C:\wk\src\a.cs"
            // give "\src\a.cs" and then "/src/a.cs".
            string relPath = path.Replace(workspacePath, "").Replace("\\", "/");

            // An empty relPath, for a path equal to the workspace itself, becomes "/".
            if (relPath.Length == 0 || relPath[0] != '/')
            {
                relPath = '/' + relPath;
            }

            return PrefixedRule(relPath, operationType);
        }

        static string GetRulesByName(
            string path, FilterOperationType operationType)
        {
            // Only the last path component is kept; for example, "/wk/bin" gives "bin".
            return PrefixedRule(Path.GetFileName(path), operationType);
        }

        static string PrefixedRule(string rule, FilterOperationType operationType)
        {
            if (operationType == FilterOperationType.Add)
                return rule;
            // Every operation other than Add gets the '!' negation prefix.
            return '!' + rule;
        }
    }
 }
