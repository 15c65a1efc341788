using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class GetCodeReviewPlasticLink
    {
        public static string From(RepositorySpec repSpec, long reviewId)
        {
            return string.Format(
                LINK_PATTERN,
                GetServer.FromRepositorySpec(repSpec),
                System.Web.HttpUtility.UrlEncode(repSpec.Name),
                reviewId.ToString());
        }

        const string LINK_PATTERN = "plastic://{0}/repos/{1}/code-reviews/{2}";
    }
}
