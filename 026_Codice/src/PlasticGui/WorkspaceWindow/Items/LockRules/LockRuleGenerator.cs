/*
 * Derives a lock rule from a server path according to the chosen rule type. FullPath and any
 * unlisted value fall through to the default branch.
 */
using System.IO;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    public static class LockRuleGenerator
    {
        public enum RuleType
        {
            Extension,
            Name,
            Directory,
            FullPath
        }

        public static string Build(string serverPath, RuleType ruleType)
        {
            switch (ruleType)
            {
                case RuleType.Extension:
                    // For "/art/a.png" this gives "*.png"; a path without an extension gives "*"
                    // alone.
                    return "*" + Path.GetExtension(serverPath);
                case RuleType.Name:
                    // For the same path, Name gives "a.png".
                    return Path.GetFileName(serverPath);
                case RuleType.Directory:
                    return WorkspacePath.ToCMFormat(Path.GetDirectoryName(serverPath));
                default:
                    return WorkspacePath.ToCMFormat(serverPath);
            }
        }
    }
}
