/*
 * Feeds the items changed by a partial update to after-update triggers as report lines. Nothing is
 * computed when the object is built; only when the trigger asks for the report does it collect the
 * differences from the stored out-of-date items and convert them into lines relative to the
 * workspace's client path.
 */
using System.Collections.Generic;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Triggers;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using System.Linq;

namespace Codice.Client.GameUI.Update
{
    public class PartialUpdateUpdatedItemsReport 
        : TriggerManager.IUpdatedItems
    {
        List<string> TriggerManager.IUpdatedItems.GetUpdatedItemsReport()
        {
            List<Difference> allDifferences = GetAllDifferences(mUpdatedItems);

            return ConvertDifferencesToUpdatedItemsReport.Convert(
                mWkInfo.ClientPath, allDifferences);
        }

        public PartialUpdateUpdatedItemsReport(
            WorkspaceInfo wkInfo, List<OutOfDateItemsByMount> updatedItems)
        {
            mWkInfo = wkInfo;
            mUpdatedItems = updatedItems;
        }

        /// <summary>
        /// Mounts without changes are skipped; within each mount the order is added, changed,
        /// deleted, then moved.
        /// </summary>
        static List<Difference> GetAllDifferences(
            List<OutOfDateItemsByMount> updatedItems)
        {
            List<Difference> result = new List<Difference>();
            foreach(OutOfDateItemsByMount item in updatedItems)
            {
                if (!item.HasChanges())
                    continue;

                result.AddRange(item.Added.Cast<Difference>().ToList());
                result.AddRange(item.Changed.Cast<Difference>().ToList());
                result.AddRange(item.Deleted.Cast<Difference>().ToList());
                result.AddRange(item.Moved.Cast<Difference>().ToList());
            }

            return result;
        }

        WorkspaceInfo mWkInfo;
        List<OutOfDateItemsByMount> mUpdatedItems;
    }
}
