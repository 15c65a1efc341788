/*
 * Decides whether local workspace changes are applied in memory for a find-merge, and reads the
 * options for matching moved items from GUI configuration. The configuration source depends on
 * flavor and platform: Plastic on Windows reads GuiClientConfig, and every other case, Gluon
 * included, reads PlasticGuiConfig. When the moved calculation is turned off in that source, null
 * options are passed on instead of a populated object.
 */
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class ApplyLocalChanges
    {
        public static ApplyWorkspaceLocalChanges.ResultForFindMerge ApplyInMemoryForFindMerge(
            WorkspaceInfo wkInfo,
            EnumMergeType mergeType)
        {
            // Merge-to types skip the workspace entirely and return the Empty result.
            if (MergeTypeClassifier.IsMergeTo(mergeType))
                return ApplyWorkspaceLocalChanges.ResultForFindMerge.Empty;

            // The Plastic flavor is hard-coded here; Gluon callers use
            // GetGluonMovedMatchingOptions instead.
            MovedMatchingOptions movedMatchingOptions = IsLocallyMovedCalculationEnabled(
                PlasticFlavor.Plastic) ?
                GetMovedMatchingOptionsFromGuiConfig(PlasticFlavor.Plastic) : null;

            return ApplyWorkspaceLocalChanges.ApplyInMemoryForFindMerge(
                wkInfo, movedMatchingOptions);
        }

        public static MovedMatchingOptions GetGluonMovedMatchingOptions()
        {
            return IsLocallyMovedCalculationEnabled(PlasticFlavor.Gluon) ?
                GetMovedMatchingOptionsFromGuiConfig(PlasticFlavor.Gluon) : null;
        }

        /// <summary>
        /// The two branches copy the same three settings and differ only in which configuration
        /// object they read. Unlike the callers above, this method always returns a populated
        /// object and never null.
        /// </summary>
        public static MovedMatchingOptions GetMovedMatchingOptionsFromGuiConfig(
            PlasticFlavor plasticFlavor)
        {
            MovedMatchingOptions movedMatchingOptions = new MovedMatchingOptions();

            if (plasticFlavor == PlasticFlavor.Plastic && PlatformIdentifier.IsWindows())
            {
                GuiClientConfigData configData = GuiClientConfig.Get().Configuration;
                movedMatchingOptions.AllowedChangesPerUnit = configData.AllowedChangesPerUnit;
                movedMatchingOptions.bBinMatchingOnlySameExtension = configData.CommitMovedBinOnlySameExtension;
                movedMatchingOptions.bTxtMatchingOnlySameExtension = configData.CommitMovedTxtOnlySameExtension;
                return movedMatchingOptions;
            }

            PlasticGuiConfigData plasticGuiConfigData = PlasticGuiConfig.Get().Configuration;
            movedMatchingOptions.AllowedChangesPerUnit = plasticGuiConfigData.AllowedChangesPerUnit;
            movedMatchingOptions.bBinMatchingOnlySameExtension = plasticGuiConfigData.CommitMovedBinOnlySameExtension;
            movedMatchingOptions.bTxtMatchingOnlySameExtension = plasticGuiConfigData.CommitMovedTxtOnlySameExtension;
            return movedMatchingOptions;
        }

        /// <summary>
        /// Uses the same flavor and platform rule as GetMovedMatchingOptionsFromGuiConfig, so the
        /// enabled flag and the options always come from the same configuration.
        /// </summary>
        static bool IsLocallyMovedCalculationEnabled(PlasticFlavor plasticFlavor)
        {
            if (plasticFlavor == PlasticFlavor.Plastic && PlatformIdentifier.IsWindows())
                return GuiClientConfig.Get().Configuration.CommitCalculateManuallyMoved;

            return PlasticGuiConfig.Get().Configuration.CommitCalculateManuallyMoved;
        }
    }
}
