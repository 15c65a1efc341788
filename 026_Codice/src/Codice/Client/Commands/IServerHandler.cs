/*
 * Contract that lists all repositories, with a flag that filters out deleted ones.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IServerHandler
    {
        List<RepositoryInfo> GetAllRepositories(bool bFilterDeleted);
    }
}
