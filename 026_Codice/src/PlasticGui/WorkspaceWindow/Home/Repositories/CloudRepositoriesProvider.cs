/*
 * Supplies the repository list for a cloud server. A null or empty server name returns a new empty
 * ArrayList without calling the API. Otherwise all repositories of that server are fetched, with
 * deleted ones left out when asked.
 */
using System.Collections;

using Codice.CM.Common;
using PlasticGui.SwitcherWindow.Repositories;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class CloudRepositoriesProvider : IRepositoriesProvider
    {
        #region IRepositoriesProvider

        IList IRepositoriesProvider.GetRepositories(string server, bool bFilterDeleted)
        {
            if (string.IsNullOrEmpty(server))
                return new ArrayList();

            return Plastic.API.GetAllRepositories(server, bFilterDeleted);
        }

        #endregion
   }
}
