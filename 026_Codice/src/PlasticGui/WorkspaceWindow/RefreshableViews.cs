/*
 * Registry of views to refresh, grouped by ViewType. RefreshView calls Refresh on every view
 * registered for a type, in the order they were added.
 */
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow
{
    public class RefreshableViews
    {
        public void Add(ViewType viewType, IRefreshableView view)
        {
            List<IRefreshableView> views;
            if (mRefreshableViews.TryGetValue(viewType, out views))
            {
                // Duplicates are not checked, so a view added twice is refreshed twice and needs
                // two Remove calls.
                views.Add(view);
                return;
            }

            views = new List<IRefreshableView>();
            views.Add(view);
            mRefreshableViews.Add(viewType, views);
        }

        public void Remove(ViewType viewType, IRefreshableView view)
        {
            List<IRefreshableView> views;
            if (!mRefreshableViews.TryGetValue(viewType, out views))
                return;

            views.Remove(view);

            if (views.Count > 0)
                return;

            // An empty list is dropped, so the map only holds types that still have views.
            mRefreshableViews.Remove(viewType);
        }

        public void RefreshView(ViewType viewType)
        {
            List<IRefreshableView> views;
            if (!mRefreshableViews.TryGetValue(viewType, out views))
                return;

            // Refresh must not Add or Remove views of the same type, because changing the list
            // during this foreach makes the enumerator throw.
            foreach (IRefreshableView refreshableView in views)
            {
                refreshableView.Refresh();
            }
        }

        Dictionary<ViewType, List<IRefreshableView>> mRefreshableViews =
            new Dictionary<ViewType, List<IRefreshableView>>();
    }
}
