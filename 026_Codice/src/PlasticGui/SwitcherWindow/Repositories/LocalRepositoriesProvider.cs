/*
 * Lists repositories, using the server-less API overload when no server is given and the
 * server-specific overload otherwise; bFilterDeleted is passed straight through.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public class LocalRepositoriesProvider : IRepositoriesProvider
    {
        IList IRepositoriesProvider.GetRepositories(string server, bool bFilterDeleted)
        {
            if (string.IsNullOrEmpty(server))
                return Plastic.API.GetAllRepositories(bFilterDeleted);

            return Plastic.API.GetAllRepositories(server, bFilterDeleted);
        }
    }
}
