using System.Linq;

using Codice.CM.Common;
using Codice.Utils;
using HttpUtility = System.Web.HttpUtility;

namespace Codice.Client.Common
{
    public static class GetDiffPlasticLink
    {
        public static string From(RepositorySpec repSpec,
                                  RepObjectInfo srcObjectInfo,
                                  RepObjectInfo dstObjectInfo)
        {
            string resource = srcObjectInfo != null
                ? GetTwoObjectsResource(srcObjectInfo, dstObjectInfo)
                : GetSingleObjectResource(dstObjectInfo);

            return BuildLink(GetServer.FromRepositorySpec(repSpec), repSpec.Name, resource);
        }

        static string BuildLink(string server, string repoName, string resource)
        {
            return string.Format(LINK_PATTERN, server, HttpUtility.UrlEncode(repoName), resource);
        }

        /// <summary>
        /// Dispatches on the runtime type: changesets, branches and labels get a resource, while
        /// any other type, including null, yields an empty string.
        /// </summary>
        static string GetSingleObjectResource(RepObjectInfo repObjectInfo)
        {
            if (repObjectInfo is ChangesetInfo)
                return GetChangesetResource((ChangesetInfo)repObjectInfo);

            if (repObjectInfo is BranchInfo)
                return GetBranchResource((BranchInfo)repObjectInfo);

            if (repObjectInfo is MarkerInfo)
                return GeLabelResource((MarkerInfo)repObjectInfo);

            return string.Empty;
        }

        /// <summary>
        /// Only a changeset–changeset or label–label pair gives a range such as
        /// "changesets/10..12"; mixed or other pairs yield an empty string.
        /// </summary>
        static string GetTwoObjectsResource(
            RepObjectInfo srcRepObjectInfo, RepObjectInfo dstRepObjectInfo)
        {
            if (srcRepObjectInfo is ChangesetInfo &&
                dstRepObjectInfo is ChangesetInfo)
            {
                return string.Format("changesets/{0}..{1}",
                    ((ChangesetInfo)srcRepObjectInfo).ChangesetId,
                    ((ChangesetInfo)dstRepObjectInfo).ChangesetId);
            }

            if (srcRepObjectInfo is MarkerInfo &&
                dstRepObjectInfo is MarkerInfo)
            {
                return string.Format("labels/{0}..{1}",
                    HttpUtility.UrlEncode(((MarkerInfo)srcRepObjectInfo).Name),
                    HttpUtility.UrlEncode(((MarkerInfo)dstRepObjectInfo).Name));
            }

            return string.Empty;
        }

        /// <summary>
        /// Negative ids are treated as shelvesets and negated, so id -5 becomes "shelvesets/5"
        /// while 5 becomes "changesets/5".
        /// </summary>
        static string GetChangesetResource(ChangesetInfo changesetInfo)
        {
            if (changesetInfo.ChangesetId < 0)
                return string.Format("shelvesets/{0}", -changesetInfo.ChangesetId);
            else
                return string.Format("changesets/{0}", changesetInfo.ChangesetId);
        }

        /// <summary>
        /// Leading slashes are trimmed and empty segments dropped, then each segment is encoded on
        /// its own so the separators stay literal; for example, "/main/my task" becomes
        /// "branches/main/my+task".
        /// </summary>
        static string GetBranchResource(BranchInfo branchInfo)
        {
            string sep = "/";
            string[] branchParts = branchInfo.BranchName.TrimStart(sep.ToCharArray())
                .Split(
                    new string[] { sep },
                    System.StringSplitOptions.RemoveEmptyEntries);

            string encodedBranch = string.Join(sep,
                branchParts.Select(part => HttpUtility.UrlEncode(part)).ToArray());

            return string.Format("branches/{0}", encodedBranch);
        }

        static string GeLabelResource(MarkerInfo labelInfo)
        {
            return string.Format("labels/{0}", labelInfo.Name);
        }

        const string LINK_PATTERN = "plastic://{0}/repos/{1}/{2}/diff";
    }
}
