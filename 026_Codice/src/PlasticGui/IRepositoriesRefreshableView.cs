/*
 * Contract for a repositories view that refreshes and selects a given RepositoryInfo.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IRepositoriesRefreshableView
    {
        void RefreshAndSelect(RepositoryInfo repInfo);
    }
}
