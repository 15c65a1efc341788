/*
 * Compares integer mappings by value: IsDuplicated matches two lists position by position, and
 * IsDifferentToAll applies it against each mapping in a list.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Annotate
{
    namespace File
    {
        class MappingDuplicatedChecker
        {
            internal static bool IsDifferentToAll(
                List<int> mapping,
                List<List<int>> mappings)
            {
                if (mappings.Count == 0)
                    return true;

                foreach (List<int> mappingInList in mappings)
                {
                    // A single match is enough to make the mapping non-unique.
                    if (IsDuplicated(mappingInList, mapping))
                        return false;
                }

                return true;
            }

            internal static bool IsDuplicated(
                List<int> mappingA,
                List<int> mappingB)
            {
                // Only mappingA's length is walked, so an empty mappingA counts as a duplicate of
                // any mapping.
                for (int i = 0; i < mappingA.Count; i++)
                {
                    if (mappingA[i] != mappingB[i])
                        return false;
                }

                return true;
            }
        }
    }
}
