/*
 * Resolves an ObjectSpec to its ObjectInfo.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public interface IObjectSpecResolver
    {
        ObjectInfo GetObjectInfoFromSpec(ObjectSpec spec);
    }
}
