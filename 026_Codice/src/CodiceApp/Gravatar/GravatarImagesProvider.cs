/*
 * Downloads a Gravatar image for an email address. The address is trimmed, lowercased and hashed
 * to a hex string with the algorithm selected by isFIPSCompliant. The hash goes into a request URL
 * that asks for images rated at most PG, and for a 404 instead of a default image when none
 * exists. Any download failure, including that 404, yields false with rawBytes null.
 */
using System;
using System.Net;

using Codice.LogWrapper;

namespace CodiceApp.Gravatar
{
    public static class GravatarImagesProvider
    {
        /// <summary>
        /// Passed as size, this leaves the size parameter out of the URL.
        /// </summary>
        public const int DEFAULT_SIZE = -1;

        private const string GRAVATAR_ENDPOINT = "https://www.gravatar.com/avatar/{0}?d=404&r={1}";
        private static ILog mLog = LogManager.GetLogger("gravatar");

        private enum MaximumMaturityRating {G, PG, R, X};

        public static bool TryDownloadGravatar(
            string email, bool isFIPSCompliant, out byte[] rawBytes)
        {
            return TryDownloadGravatar(email, DEFAULT_SIZE, isFIPSCompliant, out rawBytes);
        }

        public static bool TryDownloadGravatar(
            string email, int size, bool isFIPSCompliant, out byte[] rawBytes)
        {
            string emailHash = GetHashForGravatarEmail(email, isFIPSCompliant);
            Uri gravatarUri = BuildGravatarUri(
                emailHash, size, MaximumMaturityRating.PG);

            return TryDownloadGravatar(gravatarUri, out rawBytes);
        }

        static string GetHashForGravatarEmail(string email, bool isFIPSCompliant)
        {
            // use the email despite its case, to normalize the email, even when the Trim
            // handles most of the cases, to avoid possible issues with spaces or tabs
            // at the beginning/end of the name
            return Hashes.GetHexHashCode(email.Trim().ToLowerInvariant(), isFIPSCompliant);
        }

        static Uri BuildGravatarUri(
            string emailHash, int size, MaximumMaturityRating maxMaturityRating)
        {
            string result = string.Format(
                GRAVATAR_ENDPOINT, emailHash, maxMaturityRating.ToString().ToLower());

            if (size != DEFAULT_SIZE)
            {
                // For example, size 80 appends "&s=80".
                result += string.Format("&s={0}", size.ToString());
            }

            return new Uri(result);
        }

        static bool TryDownloadGravatar(Uri uri, out byte[] rawBytes)
        {
            rawBytes = null;
            try
            {
                using (var wc = new WebClient())
                {
                    // DownloadData throws on an HTTP error status, so the 404 for a missing image
                    // reaches the catch below.
                    rawBytes = wc.DownloadData(uri);

                    return true;
                }
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("Could not download gravatar with id '{0}'", uri);
                mLog.DebugFormat(ex.StackTrace);
                return false;
            }
        }
    }
}
