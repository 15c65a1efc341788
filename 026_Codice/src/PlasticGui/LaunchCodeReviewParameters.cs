/*
 * Builds the parameters for a code review window from a link URI. The last path segment of the URI
 * becomes the review id. The repository spec is derived from the URI, and the repository info and
 * the review are then fetched. Lookup failures are logged and swallowed, so callers can receive a
 * WindowParameters with some or all fields null.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace PlasticGui
{
    public class LaunchCodeReviewParameters
    {
        public static WindowParameters FromPlasticLink(string plasticlink)
        {
            Uri uri = new Uri(plasticlink);
            SpecResolver specResolver = new SpecResolver();

            RepositoryInfo repInfo = null;
            RepositorySpec repSpec = null;
            ReviewInfo codereview = null;

            // This parse runs outside the try block, so a last segment that is not a number throws
            // to the caller instead of being logged; a link ending in "/42" yields id 42.
            long id = Convert.ToInt64(uri.Segments[uri.Segments.Length - 1]);
            // The three lookups depend on each other in order, so if one throws, the later ones
            // are skipped and their fields stay null.
            try
            {
                repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(uri, null);
                repInfo = specResolver.GetRepInfo(repSpec);
                codereview = Plastic.API.GetReview(repSpec, id);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Cannot resolve code review id {0}: {1}",
                    plasticlink, ex.Message);
                mLog.DebugFormat(ex.StackTrace);
            }

            return new WindowParameters()
            {
                RepSpec = repSpec,
                RepInfo = repInfo,
                ReviewInfo = codereview,
            };
        }

        private static readonly ILog mLog = LogManager.GetLogger("LaunchCodeReviewParameters");

        public class WindowParameters
        {
            public RepositorySpec RepSpec;
            public RepositoryInfo RepInfo;
            public ReviewInfo ReviewInfo;
        }
    }
}
