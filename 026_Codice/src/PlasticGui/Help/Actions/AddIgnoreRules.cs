/*
 * Merges a list of ignore rules into the workspace's ignore.conf file. The file's existing lines
 * are read into a set, any rules not already present are added, and the whole file is rewritten
 * from that set. ForVisualStudio and ForUnity get their rules from the matching condition class,
 * which reports the rules still missing. They then refresh the given view when there is one.
 */
using System.Collections.Generic;
using System.IO;

using PlasticGui.Help.Conditions;

namespace PlasticGui.Help.Actions
{
    public static class AddIgnoreRules
    {
        public static void ForVisualStudio(
            string wkPath,
            IRefreshableView view)
        {
            WriteRules(
                wkPath,
                VisualStudioConditions.GetMissingIgnoredRules(wkPath));

            if (view == null)
                return;

            view.Refresh();
        }

        public static void ForUnity(
            string wkPath,
            IRefreshableView view)
        {
            WriteRules(
                wkPath,
                UnityConditions.GetMissingIgnoredRules(wkPath));

            if (view == null)
                return;

            view.Refresh();
        }

        /// <summary>
        /// Returns without touching the file when there is nothing to add, so an existing file is
        /// neither rewritten nor created.
        /// </summary>
        public static void WriteRules(
            string wkPath,
            List<string> rules)
        {
            if (rules.Count == 0)
                return;

            string ignoreFile = Path.Combine(wkPath, "ignore.conf");
            HashSet<string> fileContent = ReadFileContent(ignoreFile);

            AppendRules(
                rules,
                fileContent);

            WriteRulesToFile(
                ignoreFile,
                fileContent);
        }

        /// <summary>
        /// Each line is trimmed and blank lines are dropped. A missing file yields an empty set, so
        /// the later write creates the file.
        /// </summary>
        static HashSet<string> ReadFileContent(string ignorePath)
        {
            HashSet<string> result = new HashSet<string>();

            if (!File.Exists(ignorePath))
                return result;

            using (StreamReader reader = new StreamReader(ignorePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line == string.Empty)
                        continue;

                    if (result.Contains(line))
                        continue;

                    result.Add(line);
                }
            }

            return result;
        }

        static void AppendRules(
            List<string> rules, HashSet<string> fileContent)
        {
            foreach (string rule in rules)
            {
                // Rules are trimmed the same way as file lines, so " bin " matches an existing
                // "bin" entry and is not added twice.
                string trimmedRule = rule.Trim();
                if (string.IsNullOrEmpty(trimmedRule))
                    continue;

                if (fileContent.Contains(trimmedRule))
                    continue;

                fileContent.Add(trimmedRule);
            }
        }

        static void WriteRulesToFile(
            string ignorePath,
            HashSet<string> fileContent)
        {
            // Passing false for append overwrites the file, so its content becomes exactly the
            // set. Blank or repeated lines from the old file are not kept.
            using (StreamWriter writer = new StreamWriter(ignorePath, false))
            {
                foreach (string rule in fileContent)
                {
                    writer.WriteLine(rule);
                }
            }
        }
    }
}
