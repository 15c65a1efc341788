/*
 * Resolves the workspace that contains a path, or the current directory, through the connection's
 * workspace handler. Any exception during path conversion or lookup is swallowed, so failure shows
 * up only as false with wkInfo null.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    internal static class GetWorkspaceInfo
    {
        internal static bool TryFromCurrentDirectory(out WorkspaceInfo wkInfo)
        {
            return TryFromPath(CurrentDirectory.Get(), out wkInfo);
        }

        internal static bool TryFromPath(string wkPath, out WorkspaceInfo wkInfo)
        {
            wkInfo = null;
            // Getting the handler happens outside the try, so errors here still propagate.
            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            try
            {
                wkPath = Platform.GetPath(wkPath);


                wkInfo = wkHandler.GetWorkspaceFromPath(wkPath);
            }
            catch
            {
            }

            return (wkInfo != null);
        }
    }
}
