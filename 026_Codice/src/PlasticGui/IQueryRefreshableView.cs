/*
 * Contract for a view that refreshes and selects a given repository object.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IQueryRefreshableView
    {
        void RefreshAndSelect(RepObjectInfo repObj);
    }
}
