/*
 * Command-line names for showing a changeset or a branch. Each "--" parameter form pairs with the
 * bare word above it, plus source and destination changeset parameters for a diff.
 */
using Codice.Utils;

namespace Codice.Client.IssueTracker
{
    public class IssueTrackerExtensionConstants
    {
        public static string CSET_DIFF_STRING = "showchangeset";
        public static string CSET_DIFF_PARAMETER = "--showchangeset";

        public static string BRANCH_DIFF_STRING = "showbranch";
        public static string BRANCH_DIFF_PARAMETER = "--showbranch";

        public static string CSET_SRC_DIFF_PARAMETER = "--diffchangesetsrc";
        public static string CSET_DST_DIFF_PARAMETER = "--diffchangesetdst";
    }
}
