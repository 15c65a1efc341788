using System.Text.RegularExpressions;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A changeset comment names the review change requests it applies as "cr:ID"; after the
    /// comment of a changeset changes, each change request it names is marked as applied in that
    /// changeset. A null or empty comment names none.
    /// </summary>
    public static class UpdateChangeRequestsAppliedInChangeset
    {
        public static void Update(RepositoryInfo repInfo, long changesetId, string comment)
        {
            if (string.IsNullOrEmpty(comment))
                return;

            IReviewHandler reviewHandler = CmConnection.Get().GetReviewHandler(repInfo.Server);

            foreach (Match match in CHANGE_REQUEST_REGEX.Matches(comment))
            {
                reviewHandler.SetCodeReviewCommentAppliedInChangeset(
                    repInfo.Id, long.Parse(match.Groups[1].Value), changesetId);
            }
        }

        static readonly Regex CHANGE_REQUEST_REGEX = new Regex(
            @"\bcr:(\d+)\b", RegexOptions.IgnoreCase);
    }
}
