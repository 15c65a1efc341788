/*
 * Scans the workspace status for changes in the added category and returns true at the first path
 * that ends in ".private." followed by digits. It returns false when no path matches.
 */
using System.Text.RegularExpressions;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

namespace PlasticGui.Help.Conditions
{
    public static class HasRenamedPrivateItemsCondition
    {
        public static bool Evaluate(WorkspaceStatusResult workspaceStatus)
        {
            foreach (ChangeInfo change in workspaceStatus.Changes)
            {
                if (!ChangeTypesClassifier.IsInAddedCategory(change.ChangeTypes))
                    continue;

                if (mRenamedPrivateItemPattern.IsMatch(change.Path))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The pattern is anchored at the end of the path. For example, "Hero.prefab.private.13"
        /// matches, but "Hero.prefab.private.13.meta" does not.
        /// </summary>
        static readonly Regex mRenamedPrivateItemPattern = new Regex(
            @"\.private\.[0-9]+$", RegexOptions.Compiled);
    }
}
