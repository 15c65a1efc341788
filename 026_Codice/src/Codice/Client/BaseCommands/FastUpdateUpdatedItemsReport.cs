using System.Collections.Generic;

using Codice.Client.BaseCommands.Triggers;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Gives after-update triggers the list of items a fast update applied, taken from the
    /// applier result of every mount.
    /// </summary>
    internal class FastUpdateUpdatedItemsReport : TriggerManager.IUpdatedItems
    {
        private WorkspaceInfo mWkInfo;
        private FastUpdateApplierResult mApplierResult;

        internal FastUpdateUpdatedItemsReport(WorkspaceInfo wkInfo, FastUpdateApplierResult applierResult)
        {
            mWkInfo = wkInfo;
            mApplierResult = applierResult;
        }

        List<string> TriggerManager.IUpdatedItems.GetUpdatedItemsReport()
        {
            // A null applier result (nothing applied) gives an empty report.
            return ConvertDifferencesToUpdatedItemsReport.Convert(
                mWkInfo.ClientPath,
                FastUpdateApplierResultDifferencesWalker.GetAllDifferences(mApplierResult));
        }
    }
}
