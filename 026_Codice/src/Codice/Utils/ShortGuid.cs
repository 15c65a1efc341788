/*
 * Shortens a GUID to its first 8 characters and returns null, empty or shorter strings unchanged.
 */
using System;

namespace Codice.Utils
{
    public static class ShortGuid
    {
        public static string Get(Guid guid)
        {
            // The "N" format has no hyphens, so the first 8 characters are the first hex group.
            return Get(guid.ToString("N"));
        }

        public static string Get(string guidString)
        {
            if (string.IsNullOrEmpty(guidString) || guidString.Length < SHORT_GUIDE_LEN)
            {
                return guidString;
            }

            return guidString.Substring(0, SHORT_GUIDE_LEN);
        }

        const int SHORT_GUIDE_LEN = 8;
    }
}
