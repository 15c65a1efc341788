/*
 * Builds an ItemSpec either from an "itemid:" number or from a path after "item:", and in both
 * cases adds the repository from the '@' suffix.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class ItemSpecGenerator
    {
        internal static ItemSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            if (!SpecPreffixChecker.Check(bForcePreffix, "item:", ref spec))
                return null;

            ItemSpec retSpec = new ItemSpec();

            // "itemid:" anywhere in the text selects the id form, and path then stays null.
            if (spec.IndexOf("itemid:") != -1)
            {
                string strItemId = ExtractSpecString.ExtractId(spec, "itemid:");

                if (string.IsNullOrEmpty(strItemId))
                    return null;

                if (!IdParser.TryParse(strItemId, out retSpec.itemId) ||
                    (retSpec.itemId == -1))
                    return null;
            }
            else
            {
                // Path form: the text after "item:" up to '@', or null when "item:" is not found.
                retSpec.path = ExtractSpecString.Extract(spec, "item:");
            }

            retSpec.repSpec = ExtractRepSpecFromSpec.Extract(
                spec, defaultRepSpec, defaultServer);

            return retSpec;
        }
    }
}
