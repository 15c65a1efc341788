/*
 * Prunes line mappings in place, each a list of line indices. RemoveDuplicates keeps the first of
 * any mappings that MappingDuplicatedChecker.IsDuplicated finds equal, and
 * CleanAlreadyAnnotatedLines sets to -1 each entry whose target line in linesInfo already has a
 * revision.
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Annotate
{
    namespace File
    {
        internal static class MappingCleaner
        {
            internal static void RemoveDuplicates(List<List<int>> mappings)
            {
                for (int i = 0; i < mappings.Count - 1; i++)
                {
                    List<int> outerCheckMapping = mappings[i];

                    // Scanning from the end means RemoveAt only shifts entries already visited, so
                    // no candidate is skipped and the mapping at i survives.
                    int j = mappings.Count - 1;
                    while (j > i)
                    {
                        List<int> innerCheckMapping = mappings[j];

                        if (!MappingDuplicatedChecker.IsDuplicated(
                                outerCheckMapping, innerCheckMapping))
                        {
                            j--;
                            continue;
                        }

                        mappings.RemoveAt(j);
                        j--;
                    }
                }
            }

            internal static void CleanAlreadyAnnotatedLines(
                List<List<int>> mappings,
                List<AnnotateInfo> linesInfo)
            {
                foreach (List<int> mapping in mappings)
                    CleanAlreadyAnnotatedLines(mapping, linesInfo);
            }

            static void CleanAlreadyAnnotatedLines(
                List<int> mapping,
                List<AnnotateInfo> linesInfo)
            {
                for (int i = 0; i < mapping.Count; i++)
                {
                    int originalLine = mapping[i];

                    if (originalLine == -1)
                        continue;

                    if (linesInfo[originalLine].Rev == null)
                        continue;

                    mapping[i] = -1;
                }
            }
        }
    }
}
