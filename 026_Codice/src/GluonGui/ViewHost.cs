/*
 * Keeps a registry of refreshable views grouped by ViewType, plus one global progress indicator.
 * Views are registered with AddRefreshableView and unregistered with RemoveRefreshableView.
 * RefreshView, also reached through IRefreshView.ForType, calls Refresh on every view registered
 * for a type. Every list held in the shared dictionary contains at least one view. The progress
 * methods forward to whichever IGlobalProgress was last set, so SetGlobalProgressSpinner must run
 * before ShowGlobalProgress or HideGlobalProgress.
 */
using System.Collections.Generic;

using GluonGui;

using PlasticGui;

namespace GluonGui
{
    public class ViewHost : IRefreshView
    {
        void IRefreshView.ForType(ViewType viewType)
        {
            RefreshView(viewType);
        }

        public void AddRefreshableView(ViewType viewType, IRefreshableView view)
        {
            List<IRefreshableView> viewsForType;

            // The first registration for a type creates its list. A view added twice is stored
            // twice and refreshed twice.
            if (!mRefreshableViews.TryGetValue(viewType, out viewsForType))
            {
                viewsForType = new List<IRefreshableView>();
                mRefreshableViews.Add(viewType, viewsForType);
            }

            viewsForType.Add(view);
        }

        public void RemoveRefreshableView(ViewType viewType, IRefreshableView view)
        {
            List<IRefreshableView> viewsForType;
            if (!mRefreshableViews.TryGetValue(viewType, out viewsForType))
                return;

            viewsForType.Remove(view);

            // Dropping the key once its list is empty keeps every stored list non-empty, which
            // GetRefreshableView relies on.
            if (viewsForType.Count > 0)
                return;

            mRefreshableViews.Remove(viewType);
        }

        public IRefreshableView GetRefreshableView(ViewType viewType)
        {
            if (!mRefreshableViews.ContainsKey(viewType))
                return null;

            // Returns the earliest registered view still present. Index 0 cannot fail because
            // stored lists are never empty.
            return mRefreshableViews[viewType][0];
        }

        public void RefreshView(ViewType viewType)
        {
            List<IRefreshableView> viewsForType;
            if (!mRefreshableViews.TryGetValue(viewType, out viewsForType))
                return;

            // Refresh must not add or remove views of this type, since changing a List<T> during
            // foreach throws InvalidOperationException.
            foreach (IRefreshableView view in viewsForType)
                view.Refresh();
        }

        public List<IRefreshableView> GetAllViews()
        {
            List<IRefreshableView> result = new List<IRefreshableView>();

            foreach (List<IRefreshableView> viewsForType in mRefreshableViews.Values)
                result.AddRange(viewsForType);

            return result;
        }

        public void SetGlobalProgressSpinner(IGlobalProgress spinner)
        {
            mGlobalProgress = spinner;
        }

        public void ShowGlobalProgress(string progressText)
        {
            mGlobalProgress.SetText(progressText);
            mGlobalProgress.Show();
        }

        public void HideGlobalProgress()
        {
            mGlobalProgress.Hide();
        }

        public interface IGlobalProgress
        {
            void Show();

            void Hide();

            void SetText(string text);

            void Dispose();
        }

        Dictionary<ViewType, List<IRefreshableView>> mRefreshableViews = new Dictionary<ViewType, List<IRefreshableView>>();
        IGlobalProgress mGlobalProgress;
    }
}
