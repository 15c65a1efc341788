/*
 * Builds a RevIdUserRevSpec from a revision body and a repository text that are already split
 * apart, such as those RevSpecParser.TryParse fills.
 */
using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class RevIdUserRevSpecGenerator
    {
        internal static RevIdUserRevSpec Gen(
            string bodySpec,
            string repSpec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            // The body must be exactly revid: followed by digits, so revid:120380 gives 120380.
            string strRevId = ExtractSpecString.ExtractExactId(bodySpec, "revid:");

            if (strRevId == null || strRevId == string.Empty)
                return null;

            RevIdUserRevSpec retSpec = new RevIdUserRevSpec();

            if (!IdParser.TryParse(strRevId, out retSpec.RevisionId) ||
                (retSpec.RevisionId == -1))
                return null;

            // An empty repository text uses the default; otherwise Gen may return null and leave
            // the spec with no repository.
            if (string.IsNullOrEmpty(repSpec))
            {
                retSpec.repSpec = defaultRepSpec;
                return retSpec;
            }

            retSpec.repSpec = RepositorySpecGenerator.Gen(
                false, repSpec, defaultServer);

            return retSpec;
        }
    }
}
