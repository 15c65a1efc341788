/*
 * Builds a RepositoryServerSpec holding the text after "repserver:".
 */
using Codice.CM.Common;
using Codice.Client.Common.Specs.Generators;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class RepositoryServerSpecGenerator
    {
        internal static RepositoryServerSpec Gen(
            bool bForcePreffix,
            string spec)
        {
            if (!SpecPreffixChecker.Check(bForcePreffix, "repserver:", ref spec))
                return null;

            // repserver:myserver:8084 gives myserver:8084; the text is taken to start with the
            // prefix.
            string repServer = spec.Substring("repserver:".Length);

            return new RepositoryServerSpec()
            {
                Server = repServer
            };
        }
    }
}
