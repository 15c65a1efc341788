/*
 * Tells whether a profile connects automatically or on demand.
 */
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common
{
    public enum ProfileConnectionType
    {
        Automatic,
        OnDemand
    }
}
