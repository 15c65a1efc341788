/*
 * Lists repositories on a given cloud server, returning an empty list without any API call when no
 * server is named.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public class CloudRepositoriesProvider : IRepositoriesProvider
    {
        IList IRepositoriesProvider.GetRepositories(string server, bool bFilterDeleted)
        {
            if (string.IsNullOrEmpty(server))
                return new ArrayList();

            return Plastic.API.GetAllRepositories(server, bFilterDeleted);
        }
    }
}
