/*
 * Builds a RevSpec for an item id at a branch, label or changeset, taking the repository from the
 * separate repository text or the default.
 */
using Codice.CM.Common;
using Codice.Client.Common.Specs;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class RevItemIdSpecGenerator
    {
        internal static RevSpec Gen(
            string body,
            string brName,
            string lbName,
            string csNumber,
            string repSpec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            string strItemId = ExtractSpecString.ExtractExactId(body, "itemid:");

            if (strItemId == null || strItemId == string.Empty)
                return null;

            // At least one of a label, a branch or a numeric changeset is required.
            if (!HasEspecificRevisionInfo.Check(brName, lbName, csNumber))
                return null;

            RevSpec retSpec = new RevSpec();

            if (!IdParser.TryParse(strItemId, out retSpec.itemId) ||
                (retSpec.itemId == -1))
                return null;

            retSpec.brName = brName;
            retSpec.lbName = lbName;

            // An empty changeset becomes -1; shelve text from RevSpecParser, such as -123 for
            // sh:123, gives a negative number.
            if (!IdParser.TryParse(csNumber, out retSpec.changesetNumber))
                return null;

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
