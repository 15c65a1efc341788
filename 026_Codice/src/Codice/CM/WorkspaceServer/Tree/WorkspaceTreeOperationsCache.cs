/*
 * Keeps one WorkspaceTreeOperations per workspace client path and creates it on first request.
 */
using System.Collections.Generic;

using Codice.CM.Common;


namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceTreeOperationsCache
    {
        internal WorkspaceTreeOperations Get(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeOperations result;

            // The key is the client path alone, so two WorkspaceInfo objects with the same path
            // share the instance built from the first one.
            if (!mInstances.TryGetValue(wkInfo.ClientPath, out result))
            {
                result = new WorkspaceTreeOperations(wkInfo);
                mInstances.Add(wkInfo.ClientPath, result);
            }

            return result;
        }

        private Dictionary<string, WorkspaceTreeOperations> mInstances =
            new Dictionary<string, WorkspaceTreeOperations>();
    }
}
