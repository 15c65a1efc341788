/*
 * Looks up the repository that holds a given path, and returns false instead of throwing when none
 * is found.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal static class GetRepositoryInfo
    {
        internal static bool TryFromPath(string path, out Codice.CM.Common.RepositoryInfo repInfo)
        {
            repInfo = null;
            // The handler is fetched outside the try, so errors while getting the connection still
            // propagate. Only errors from path conversion and lookup are swallowed.
            IWorkspaceTreeHandler wktreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            try
            {
                path = Platform.GetPath(path);
                repInfo = wktreeHandler.GetRepositoryFromPath(path);
            }
            catch
            {
            }

            return repInfo!=null;
        }
    }
}
