/*
 * Converts between user names and SEID values in both directions.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public interface ISEIDNameResolver
    {
        SEID GetSEIDFromName(string userName);
        string GetNameFromSEID(SEID seid);
    }
}
