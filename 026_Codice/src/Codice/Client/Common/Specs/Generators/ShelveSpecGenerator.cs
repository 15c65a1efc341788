/*
 * Builds a ShelveSpec from a "sh:" spec: the shelve number is the text after the prefix up to '@',
 * and the repository comes from the '@' suffix.
 */
using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class ShelveSpecGenerator
    {
        internal static ShelveSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            // Null or empty text is rejected before the prefix check.
            if (spec == null || spec == "")
                return null;

            if (!SpecPreffixChecker.Check(bForcePreffix, "sh:", ref spec)) return null;

            ShelveSpec retSpec = new ShelveSpec();

            retSpec.repSpec = ExtractRepSpecFromSpec.Extract(
                spec, defaultRepSpec, defaultServer);

            string shId = ExtractSpecString.Extract(spec, "sh:");
            if (shId == null)
                return null;

            // Non-numeric text such as sh:abc gives null.
            if (!long.TryParse(shId, out retSpec.shNumber))
                return null;

            return retSpec;
        }
    }
}
