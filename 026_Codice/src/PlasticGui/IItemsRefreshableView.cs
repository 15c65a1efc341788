/*
 * Refreshes a view and reselects items, optionally the given paths, or only redraws it.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IItemsRefreshableView
    {
        void RefreshAndSelect();

        void RefreshAndSelect(
            List<string> paths);
        
        void Redraw();
    }
}
