/*
 * Maps views and merge kinds to localized sidebar button labels. ForView gives each listed
 * ViewType a fixed string key, except SyncView, whose label depends on the edition. ForView has no
 * merge type to look at, so MergeView always gets the generic merge label from
 * ForInitialMergeView. ForMergeView can refine that label once an EnumMergeType is known,
 * switching to the incoming-changes label for incoming merges.
 */
using Codice.Client.Common;

using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow
{
    public static class GetSidebarButtonText
    {
        public static string ForView(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.ItemsView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarItemsItem);
                case ViewType.PendingChangesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarPendingChangesItem);
                case ViewType.BranchExplorerView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarBranchExplorerItem);
                case ViewType.ChangesetsView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarChangesetsItem);
                case ViewType.BranchesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarBranchesItem);
                case ViewType.LabelsView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarLabelsItem);
                case ViewType.AttributesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarAttributesItem);
                case ViewType.ReviewsView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarCodeReviewsItem);
                case ViewType.SyncView:
                    // The edition check runs on every call. Cloud edition shows the replication
                    // label, and every other edition shows the merge-to label.
                    var syncText = EditionToken.IsCloudEdition() ?
                        PlasticLocalization.Name.MainSidebarReplicationItem :
                        PlasticLocalization.Name.MainSidebarMergeToItem;
                    return PlasticLocalization.GetString(syncText);
                case ViewType.MergeView:
                    // ForInitialMergeView is used here rather than ForMergeView because ForView
                    // receives no merge type.
                    return ForInitialMergeView();
                case ViewType.RepositoriesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.RepositoriesViewTitle);
                case ViewType.WorkspacesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.WorkspacesViewTitle);
                case ViewType.WorkspaceExplorerView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ExploreWorkspace);
                case ViewType.CheckinView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CheckinViewTitle);
                case ViewType.IncomingChangesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.IncomingChangesViewTitle);
                // Any ViewType without a case here, including ones added later, gets an empty
                // label rather than an error.
                default:
                    return string.Empty;
            }
        }

        public static string ForMergeView(EnumMergeType mergeType)
        {
            switch (mergeType)
            {
                case EnumMergeType.IncomingMerge:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarIncomingChangesItem);
                // Every merge type other than IncomingMerge shares the generic merge label.
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarMergeItem);
            }
        }

        public static string ForInitialMergeView()
        {
            // This uses the same key as the default branch of ForMergeView, so the label stays the
            // same if the merge later turns out not to be incoming.
            return PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarMergeItem);
        }
    }
}
