/*
 * Builds a new WorkspaceSelector with the same repository names, mounts, roots and items as the
 * given one, checking on the way that each named repository can be found.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;

namespace Codice.CM.WorkspaceServer
{
    public class SelectorTranslator
    {
        public static WorkspaceSelector GetEquivalentSelector(WorkspaceSelector selector)
        {
            if (selector == null)
                return null;

            WorkspaceSelector res = new WorkspaceSelector();
            res.Selectors = new RepositorySelector[selector.Selectors.Length];

            for (int i = 0; i < selector.Selectors.Length; i++)
            {
                RepositorySelector repSelector = selector.Selectors[i];

                RepositoryInfo repInfo = SelectorHandler.Get()
                    .GetSelectorRepository(repSelector.name);

                // The lookup result is only handed to CmAssert.CheckCmNull with REP_NOT_FOUND; it
                // is not stored in the output.
                CmAssert.CheckCmNull(repInfo, "REP_NOT_FOUND", repSelector.name);

                // Items go into a fresh array, so the result doesn't share the input's items
                // array, though the ItemSelector objects are the same references.
                List<ItemSelector> itemSelectors = new List<ItemSelector>(repSelector.items);

                res.Selectors[i] = new RepositorySelector();
                res.Selectors[i].name = repSelector.name;
                res.Selectors[i].mount = repSelector.mount;
                res.Selectors[i].root = repSelector.root;
                res.Selectors[i].items = itemSelectors.ToArray();
            }

            return res;
        }
    }
}
