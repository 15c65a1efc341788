/*
 * Maps each Gluon view to the help entries related to it, and answers which other entries to
 * suggest while one of them is shown. The table is built once when the type is initialized and is
 * only read afterwards.
 */
using System.Collections.Generic;

using PlasticGui.Help;

namespace PlasticGui.Gluon.Help
{
    public class GluonHelpRelatedViews
    {
        public static List<HelpEntry> GetRelatedHelp(
            ViewType view,
            HelpEntry help)
        {
            // A view without an entry gets a new empty list rather than null.
            if (!mRelatedViews.TryGetValue(view, out List<HelpEntry> list))
                return new List<HelpEntry>();

            // Copies the list so that removing the current entry never alters the shared static
            // table. For CheckinView with its only entry passed in, the result is empty; an entry
            // not in the list leaves the copy whole.
            List<HelpEntry> helpList = new List<HelpEntry>(list);
            helpList.Remove(help);
            return helpList;
        }

        static Dictionary<ViewType, List<HelpEntry>> BuildRelatedViews()
        {
            return new Dictionary<ViewType, List<HelpEntry>>
            {
                {
                    ViewType.WorkspaceExplorerView,
                    new List<HelpEntry>
                    {
                        HelpEntry.GluonWkExplGeneralHelp,
                        HelpEntry.GluonWkExplTipUseHistory,
                        HelpEntry.GluonWkExplTipUseContextMenu,
                        HelpEntry.GluonWkExplExplainSearch,
                        HelpEntry.PlasticSmartLocksGeneralHelp
                    }
                },
                {
                    ViewType.WorkspaceConfigurationView,
                    new List<HelpEntry>
                    {
                        HelpEntry.GluonConfigureNoPreviousConfig,
                        HelpEntry.GluonConfigurePreviousConfig
                    }
                },
                {
                    ViewType.CheckinView,
                    new List<HelpEntry>
                    {
                        HelpEntry.GluonPendingChangesOnboarding
                    }
                },
                {
                    ViewType.ChangesetsView,
                    new List<HelpEntry>
                    {
                        HelpEntry.GluonChangesetsEmptyState,
                        HelpEntry.GluonChangesetsExplainFilterAndAdvanced
                    }
                }
            };
        }

        static readonly Dictionary<ViewType, List<HelpEntry>> mRelatedViews = BuildRelatedViews();
    }
}
