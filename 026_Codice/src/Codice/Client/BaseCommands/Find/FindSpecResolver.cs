/*
 * Adapts SpecResolver to AttributeChecker.IObjectSpecResolver, forwarding each object spec to
 * GetObjectIdFromSpec for the repository given at construction.
 */
using Codice.CM.Common;
using static Codice.CM.Common.AttributeChecker;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Find
{
    internal class FindSpecResolver : AttributeChecker.IObjectSpecResolver
    {
        internal FindSpecResolver(RepositoryInfo repInfo)
        {
            mResolver = new SpecResolver(repInfo);
        }

        long AttributeChecker.IObjectSpecResolver.GetObjectId(ObjectSpec spec)
        {
            return mResolver.GetObjectIdFromSpec(spec);
        }

        readonly SpecResolver mResolver;
    }
}
