/*
 * Computes out-of-date items for help conditions, but returns null without computing when a cached
 * tree exceeds the threshold 10, so callers must handle null.
 */
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Trees;

namespace PlasticGui.Gluon.Help.Conditions
{
    public static class OutOfDateItemsForGuiHelp
    {
        public static OutOfDateItems Calculate(
            WorkspaceInfo wkInfo,
            IPlasticAPI api)
        {
            if (LocalTreesStorage.IsAnyCachedTreeBiggerThan(wkInfo, 10))
                return null;

            return api.CalculateOutOfDateItems(wkInfo);
        }
    }
}
