/*
 * Builds an AttributeSpec: the repository from the '@' suffix, the name from the text after "att:"
 * up to '@'.
 */
using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class AttributeSpecGenerator
    {
        internal static AttributeSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            // Check takes spec by ref, so later steps read whatever text it leaves.
            if (!SpecPreffixChecker.Check(bForcePreffix, "att:", ref spec))
                return null;

            return new AttributeSpec()
            {
                repSpec = ExtractRepSpecFromSpec.Extract(
                    spec, defaultRepSpec, defaultServer),
                Name = ExtractSpecString.Extract(spec, "att:")
            };
        }
    }
}
