/*
 * Parses an id as a long; null or empty text succeeds with -1, the unset value.
 */
namespace Codice.Client.Common.Specs
{
    internal static class IdParser
    {
        internal static bool TryParse(string id, out long result)
        {
            if (string.IsNullOrEmpty(id))
            {
                result = -1;
                return true;
            }

            return long.TryParse(id, out result);
        }
    }
}
