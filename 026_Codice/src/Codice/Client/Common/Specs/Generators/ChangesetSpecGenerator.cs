/*
 * Builds a changeset spec from a "cs:" spec. Any "@br:..." segment is cut out first; then the
 * repository comes from the remaining '@' suffix and the id from the text after "cs:". A numeric
 * id gives a ChangesetSpec, while any other id must parse as a GUID and gives a GuidChangesetSpec.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class ChangesetSpecGenerator
    {
        internal static ChangesetSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            if (spec == null || spec == "")
                return null;

            if (!SpecPreffixChecker.Check(bForcePreffix, "cs:", ref spec))
                return null;

            int brIndex = spec.IndexOf("@br:");

            // cs:12@br:/main@rep:r becomes cs:12@rep:r, and cs:12@br:/main becomes cs:12, so the
            // branch part never reaches the repository parser.
            if (brIndex != -1)
            {
                int secondArrobaSignIndex = spec.IndexOf("@", brIndex + 1);

                if (secondArrobaSignIndex == -1)
                    spec = spec.Substring(0, brIndex);
                else
                    spec = spec.Substring(0, brIndex) + spec.Substring(secondArrobaSignIndex);
            }

            RepositorySpec repSpec = ExtractRepSpecFromSpec.Extract(
                spec, defaultRepSpec, defaultServer);

            string csId = ExtractSpecString.Extract(spec, "cs:");
            if (csId == null)
                return null;

            ChangesetSpec retSpec = new ChangesetSpec();
            retSpec.repSpec = repSpec;
            if (long.TryParse(csId, out retSpec.csNumber))
                return retSpec;

            GuidChangesetSpec guidCsSpec = new GuidChangesetSpec();
            // An id that is neither a long nor a GUID gives null.
            if (!TryParseGuid(csId, out guidCsSpec.csGuid))
                return null;

            guidCsSpec.repSpec = repSpec;
            return guidCsSpec;
        }

        /// <summary>
        /// Wraps the Guid constructor, which throws on a bad format, into a try-style result that
        /// gives Guid.Empty on failure.
        /// </summary>
        static bool TryParseGuid(string identifier, out Guid result)
        {
            try
            {
                result = new Guid(identifier);
                return true;
            }
            catch
            {
                result = Guid.Empty;
                return false;
            }
        }
    }
}
