/*
 * Supplies the repository list for a local setup. With no server name it calls the API overload
 * that takes no server; otherwise it fetches all repositories of the named server.
 */
using System.Collections;

using Codice.CM.Common;
using PlasticGui.SwitcherWindow.Repositories;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class LocalRepositoriesProvider : IRepositoriesProvider
    {
        #region IRepositoriesProvider

        IList IRepositoriesProvider.GetRepositories(string server, bool bFilterDeleted)
        {
            if (string.IsNullOrEmpty(server))
                return Plastic.API.GetAllRepositories(bFilterDeleted);

            return Plastic.API.GetAllRepositories(server, bFilterDeleted);
        }

        #endregion
   }
}
