/*
 * Builds a MarkerSpec with the label name after "lb:" and the repository from the '@' suffix.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class MarkerSpecGenerator
    {
        internal static MarkerSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            if (!SpecPreffixChecker.Check(bForcePreffix, "lb:", ref spec) ) return null;

            // After the checker, spec must start with "lb:", whatever bForcePreffix was.
            if (!spec.StartsWith("lb:"))
                return null;

            return new MarkerSpec()
            {
                repSpec = ExtractRepSpecFromSpec.Extract(spec, defaultRepSpec, defaultServer),
                markerName = ExtractSpecString.Extract(spec, "lb:")
            };
        }
    }
}
