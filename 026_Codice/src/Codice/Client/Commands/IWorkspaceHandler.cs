/*
 * Contract for workspace lifecycle and lookup. It creates regular or dynamic workspaces, waits for
 * dynamic ones to mount, and deletes, renames, relocates and lists workspaces. It also finds a
 * workspace by name, Guid or path. Create, rename and location change each return a WorkspaceInfo.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IWorkspaceHandler
    {
        /// <summary>
        /// bSetDefaultSelector is passed in by the caller, and wasExistingWorkspace comes back as
        /// an out flag from the implementation.
        /// </summary>
        WorkspaceInfo CreateWorkspace(
            WorkspaceInfo info,
            bool bSetDefaultSelector,
            out bool wasExistingWorkspace);

        WorkspaceInfo CreateDynamicWorkspace(
            WorkspaceInfo wkInfo,
            string initialTreeSpec);

        bool IsDynamicWorkspaceMounted(WorkspaceInfo wkInfo);

        /// <summary>
        /// Both wait methods are bounded by a TimeSpan: one for a single workspace, one for a list
        /// of workspaces.
        /// </summary>
        void WaitUntilDynamicWorkspaceIsMounted(WorkspaceInfo wkInfo, TimeSpan maxWaitTime);

        void WaitUntilAllDynamicWorkspacesAreMounted(
            List<WorkspaceInfo> wks,
            TimeSpan timeout);

        void DeleteWorkspace(
            WorkspaceInfo wkInfo,
            bool bKeepMetadata);

        WorkspaceInfo RenameWorkspace(
            WorkspaceInfo wkInfo,
            string newName);

        WorkspaceInfo[] GetWorkspaceList();

        WorkspaceInfo GetWorkspaceInfo(string workspacename);

        WorkspaceInfo GetWorkspaceInfo(Guid wkId);

        WorkspaceInfo GetWorkspaceFromPath(string path);

        WorkspaceInfo GetWorkspaceFromPath(
            string path,
            bool bFetchOnDisk);

        WorkspaceInfo ChangeWorkspaceLocation(WorkspaceInfo wkInfo, string newPath);
    }
}
