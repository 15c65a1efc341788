/*
 * Lists the checked-out revisions of a workspace, pairing each one with the repository resolved
 * from its spec and sending the pair to DisplayObject. DoFindCheckedout turns a failing query into
 * a notified message and a null list, and FindCheckedout then reports that no checkouts were
 * found.
 */
using System;
using System.Collections;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class FindCheckedoutCmdImpl : CmdImpl
    {
        public FindCheckedoutCmdImpl(
            ICmdNotifier notifier) : base(notifier)
        {
        }

        public void FindCheckedout(
            WorkspaceInfo wkInfo)
        {
            FindCheckedout(wkInfo, null);
        }

        public void FindCheckedout(
           WorkspaceInfo wkInfo,
           string basePath)
        {
            IList coList = DoFindCheckedout(wkInfo);

            // Only a null list, which comes from a failed query, produces this message; an empty
            // list prints nothing.
            if (coList == null)
            {
                NotifyMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMsgNocheckoutsfound));

                return;
            }

            SpecResolver specResolver = new SpecResolver();

            foreach (RevisionCheckoutInfo coInfo in coList)
            {
                // Each checkout's repository spec is resolved separately, so checkouts from
                // different repositories are shown with their own repository.
                PrintCheckoutInfo(specResolver.GetRepInfo(coInfo.repSpec), coInfo,basePath);
            }
        }

        internal IList DoFindCheckedout(WorkspaceInfo wkInfo)
        {
            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get()
                .GetWorkspaceTreeHandler();

            IList coList = null;

            try
            {
                coList = wkTreeHandler
                    .WkGetCheckedOutRevisions(wkInfo);
            }
            catch (Exception e)
            {
                NotifyMessage(Localization.GetCorrectExceptionMessage(
                    e.Message));
            }

            return coList;
        }

        void PrintCheckoutInfo(
            RepositoryInfo repInfo,
            RevisionCheckoutInfo co,
            string basePath)
        {
            // DisplayObject receives a two-element array with the repository first and the
            // checkout second.
            object[] displayParams = new object[]
                {
                    repInfo,co
                };

            DisplayObject(displayParams);
        }
    }
}
