/*
 * Refreshes a workspace information bar through the IWorkspaceInfoBar callbacks, using
 * ThreadWaiter to run remote lookups in a background delegate and apply the results in an
 * after-operation delegate. Update starts two independent operations: one loads the selector data,
 * fills the object and workspace panels, then starts a third to fetch the loaded object's comment;
 * the other loads the workspace users. Failures are handled per operation: the selector load shows
 * the exception, the comment load shows a failure message, and the user load leaves the users
 * untouched.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public static class UpdateWorkspaceInfoBar
    {
        public class UserInfo
        {
            public string UserName { get; private set; }
            public ServerProfile ServerProfile { get; private set; }
            public bool IsAdmin { get; private set; }

            public UserInfo(string userName, ServerProfile serverProfile, bool isAdmin)
            {
                UserName = userName;
                ServerProfile = serverProfile;
                IsAdmin = isAdmin;
            }
        }

        /// <summary>
        /// Callbacks filled by the operations below; each is called only from an after-operation
        /// delegate.
        /// </summary>
        public interface IWorkspaceInfoBar
        {
            void UpdateObjectInfoPanel(
                string objectType, string objectName, string repositoryName, string serverName);

            void UpdateWorkspaceInfoPanel(string workspaceName, string workspacePath);

            void SetUsers(List<UserInfo> users);

            void UpdateObjectInfoComment(string comment, bool bFailed);
        }

        public static void Update(WorkspaceInfo wkInfo, IWorkspaceInfoBar workspaceInfoBar)
        {
            UpdateWorspaceInfo(wkInfo, workspaceInfoBar);

            UpdateUsers(wkInfo, workspaceInfoBar,
                ClientConfig.Get().GetClientConfigData());
        }

        static void UpdateWorspaceInfo(WorkspaceInfo wkInfo, IWorkspaceInfoBar workspaceInfoBar)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            // Placeholder so wkStatusData holds a value before the background delegate replaces
            // it.
            WorkspaceStatusString.Data wkStatusData = WorkspaceStatusString.Data.BuildUnknown(wkInfo);

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Temporary workspaces are used as given; others are reloaded by Id to get
                    // their current selector.
                    WorkspaceInfo wkInfoUpToDate = wkInfo.IsTemporary ?
                        wkInfo : Plastic.API.GetWorkspaceFromId(wkInfo.Id);

                    wkStatusData = WorkspaceStatusString.GetSelectorData(wkInfoUpToDate);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    workspaceInfoBar.UpdateObjectInfoPanel(
                        wkStatusData.ObjectName, wkStatusData.ObjectSpec,
                        wkStatusData.RepositoryName, wkStatusData.Server);

                    workspaceInfoBar.UpdateWorkspaceInfoPanel(
                        wkStatusData.WorkspaceName, wkStatusData.WorkspacePath);

                    // The comment lookup needs the repository, server and object spec just loaded,
                    // so it is chained here rather than started from Update.
                    UpdateComment(workspaceInfoBar, wkStatusData);
                });
        }

        static void UpdateComment(IWorkspaceInfoBar workspaceInfoBar, WorkspaceStatusString.Data wkStatusData)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            RepObjectInfo repObjectInfo = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    repObjectInfo = GetRepObjectInfo(wkStatusData);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // A null result means the selector kind matched none of the cases in
                    // GetRepObjectInfo; it is shown as the same failure as an exception.
                    if (waiter.Exception != null || repObjectInfo == null)
                    {
                        workspaceInfoBar.UpdateObjectInfoComment(
                            PlasticLocalization.GetString(PlasticLocalization.Name.CannotGetComment), true);
                        return;
                    }

                    workspaceInfoBar.UpdateObjectInfoComment(repObjectInfo.Comment, false);
                });
        }

        /// <summary>
        /// Builds a repository spec from the separated name and server, then queries by the
        /// selector kind flags.
        /// </summary>
        static RepObjectInfo GetRepObjectInfo(WorkspaceStatusString.Data wkStatusData)
        {
            RepositorySpec repSpec = new RepositorySpec();

            repSpec.Name = wkStatusData.RepositoryName;
            repSpec.Server = wkStatusData.Server;

            if (wkStatusData.IsChangeset)
            {
                return Plastic.API.GetChangesetInfoFromId(
                    repSpec, Convert.ToInt64(wkStatusData.ObjectSpec));
            }
            else if (wkStatusData.IsShelve)
            {
                // Shelves are looked up through the changeset query with the negated number: an
                // ObjectSpec of "5" becomes id -5.
                return Plastic.API.GetChangesetInfoFromId(
                    repSpec, -Convert.ToInt64(wkStatusData.ObjectSpec));
            }
            else if (wkStatusData.IsLabel)
            {
                return Plastic.API.GetMarkerInfoByName(repSpec, wkStatusData.ObjectSpec);
            }
            else if (wkStatusData.IsBranch)
            {
                return Plastic.API.GetBranchInfo(repSpec, wkStatusData.ObjectSpec);
            }

            return null;
        }

        static void UpdateUsers(
            WorkspaceInfo wkInfo,
            IWorkspaceInfoBar workspaceInfoBar,
            ClientConfigData clientConfig)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            List<UserInfo> users = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    users = GetUsers.ForWorkspaceInfo(wkInfo, clientConfig);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Errors leave the user list as it was, with no message.
                    if (waiter.Exception != null)
                        return;

                    workspaceInfoBar.SetUsers(users);
                });
        }
    }
}
