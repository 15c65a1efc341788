/*
 * Builds a LinkEntitySpec from a "lnk:" spec: the name is the text after the prefix up to '@', and
 * the repository is the part after '@'.
 */
using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class LinkEntitySpecGenerator
    {
        internal static LinkEntitySpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            if (!SpecPreffixChecker.Check(bForcePreffix, "lnk:", ref spec))
                return null;

            return new LinkEntitySpec()
            {
                repSpec = ExtractRepSpecFromSpec.Extract(spec, defaultRepSpec, defaultServer),
                lnkName = ExtractSpecString.Extract(spec, "lnk:")
            };
        }
    }
}
