/*
 * Contract that triggers a refresh for a given ViewType.
 */
using PlasticGui;

namespace PlasticGui
{
    public interface IRefreshView
    {
        void ForType(ViewType viewType);
    }
}
