/*
 * Reports whether the changeset that a workspace has loaded can no longer be found in its
 * repository. Check gets the loaded changeset and the repository from the workspace tree handler,
 * then asks that repository's server for the changeset. Only a null answer yields true; every
 * other outcome, including any exception, yields false.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public static class IsWorkspaceChangesetDeleted
    {
        public static bool Check(WorkspaceInfo wkInfo)
        {
            try
            {
                IWorkspaceTreeHandler handler = CmConnection.Get().GetWorkspaceTreeHandler();
                if (handler.IsGameUIWorkspace(wkInfo))
                    return false;

                long loadedChangeset = handler.
                    GetLoadedChangeset(wkInfo);

                // A loaded changeset of 0 is not looked up and counts as not deleted.
                if (loadedChangeset == 0)
                    return false;

                RepositoryInfo repository = handler.GetRepositoryFromPath(wkInfo.ClientPath);

                if (repository == null)
                {
                    mLog.ErrorFormat("Unable to retrieve repository from workspace '{0}'",
                        wkInfo.ClientPath);
                    return false;
                }

                ChangesetInfo changeset = CmConnection.Get().GetItemHandler(
                    repository.Server).GetChangesetInfo(repository.Id, loadedChangeset);

                // A null ChangesetInfo from the server is what marks the loaded changeset as
                // deleted.
                return changeset == null;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller gets false instead of an
                // exception.
                mLog.ErrorFormat("The check if the loaded changeset was deleted failed due to the error:{0}{1}{2}",
                    e.Message, Environment.NewLine, e.StackTrace);
                return false;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("IsWorkspaceLoadingDeletedChangeset");
    }
}
