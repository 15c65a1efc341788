/*
 * Turns a list of merge differences into report lines of the form <code@workspacePath>. Convert
 * sorts the caller's list in place, then filters each entry through IsDifferenceNeeded. Moves,
 * xlink changes and changes without content change are dropped. GetUpdatedItemReportLine then maps
 * the status to a one-letter code and the repository path to a workspace path.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common.Merge;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class ConvertDifferencesToUpdatedItemsReport
    {
        public static List<string> Convert(
            string wkPath, 
            List<Difference> differences)
        {
            List<string> result = new List<string>();

            if (differences == null || differences.Count == 0)
                return result;

            // List.Sort reorders the caller's own list, so the input order is lost after this
            // call; a single element needs no sort.
            if (differences.Count > 1)
                differences.Sort(new FastUpdateChangesPathComparer());

            foreach(Difference difference in differences)
            {
                if (!IsDifferenceNeeded(difference))
                    continue;

                result.Add(GetUpdatedItemReportLine(wkPath, difference));
            }

            return result;
        }

        static bool IsDifferenceNeeded(Difference diff)
        {
            // Moves never produce a line, and any non-Changed status such as Added or Deleted is
            // always kept. A Changed entry survives only if it is not an xlink change and its
            // content changed.
            if (diff.Status == Difference.DiffNodeStatus.Moved)
                return false;

            if (diff.Status != Difference.DiffNodeStatus.Changed)
                return true;

            if (diff is DiffXlinkChanged)
                return false;

            return diff.IsContentChanged;
        }

        static string GetUpdatedItemReportLine(
            string wkPath, Difference diff)
        {
            string code = GetCodeFromDifference(diff);

            string wkItemPath = WorkspacePath.
                GetWorkspacePathFromCmPath(
                    wkPath, diff.Path, Path.DirectorySeparatorChar);

            // An Added difference gives <C@ followed by the workspace path and >, Deleted gives D,
            // and every other kept status gives U.
            return "<" + code + "@" + wkItemPath + ">";
        }

        static string GetCodeFromDifference(Difference diff)
        {
            if (diff.Status == Difference.DiffNodeStatus.Added)
                return "C";
            if (diff.Status == Difference.DiffNodeStatus.Deleted)
                return "D";
            return "U";
        }
    }
}
