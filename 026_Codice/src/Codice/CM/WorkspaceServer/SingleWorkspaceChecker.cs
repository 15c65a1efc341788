/*
 * Checks that every given path lies inside a workspace and that all the paths share one workspace,
 * which is returned. A path with no workspace fails the CmAssert check, a second workspace id
 * raises MULTIPLE_WORKSPACE_NOT_ALLOWED with the command name, and an empty path list returns
 * null.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    public class SingleWorkspaceChecker
    {
        public static WorkspaceInfo Check(IList<string> paths, string command)
        {
            WorkspaceInfo wsInfo = null;

            for (int i = 0; i < paths.Count; ++i)
            {
                WorkspaceInfo tmpWsInfo =
                    WorkspaceCache.Get().FindWorkspaceForPath(paths[i]);

                CmAssert.CheckCmNull(
                    tmpWsInfo,
                    "ISNOT_WK", paths[i]);

                if (wsInfo == null)
                {
                    wsInfo = tmpWsInfo;
                    continue;
                }

                if (wsInfo.Id != tmpWsInfo.Id)
                    throw new CmClientException("MULTIPLE_WORKSPACE_NOT_ALLOWED",
                        command);
            }

            return wsInfo;
        }

    }
}
