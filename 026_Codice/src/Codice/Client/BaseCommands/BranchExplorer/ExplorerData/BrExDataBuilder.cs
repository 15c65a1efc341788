using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    public static class BrExDataBuilder
    {
        /// <summary>
        /// Asks the server of the main repository for its branches, changesets, links and labels
        /// between the two dates (an end of -1 sets no end).
        /// </summary>
        public static BrExData GetBrExData(
            RepositoryInfo repInfo, List<RepositorySpec> repSpecs,
            long startDateInTicks, long endDateInTicks)
        {
            BranchExplorerData data = CmConnection.Get().GetItemHandler(repInfo.Server)
                .GetBranchExplorer(repInfo.Id, startDateInTicks, endDateInTicks);

            return new BrExData(repInfo, data);
        }
    }
}
