/*
 * Adds workspace paths to version control and then updates the views that show them. Run sets
 * AddOptions and calls Plastic.API.Add inside a ThreadWaiter. In the after-operation delegate it
 * reports failures, then collects every path under the added tree nodes and passes them to the
 * dynamic pending changes view. After that it updates the incoming changes updater and refreshes
 * the items view and the pending changes view. GetPathsToCheck and AddPathsRecursively turn the
 * returned tree into a flat list of paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class AddOperation
    {
        /// <summary>
        /// Receives the flattened list of paths from the add result; Run skips it when it is null.
        /// </summary>
        public interface IShowDynamicPendingChangesView
        {
            void CheckChanges(List<string> changesToCheck);
        }

        /// <summary>
        /// With a null or empty list nothing is added: itemsView and the pending changes view are
        /// refreshed, and the method returns without calling endOperationDelegate.
        /// </summary>
        public static void Run(
            IWorkspaceWindow window,
            IProgressControls progressControls,
            IItemsRefreshableView itemsView,
            IShowDynamicPendingChangesView showDynamicPendingChangesView,
            List<string> pathsToAdd,
            bool bRecurse,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate)
        {
            if (pathsToAdd == null || pathsToAdd.Count == 0)
            {
                itemsView.RefreshAndSelect();
                window.RefreshView(ViewType.PendingChangesView);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.AddProgress));

            AddOptions options = new AddOptions();

            // Parents that are still private are added too, and the parent is checked out; both
            // recursion flags follow bRecurse.
            options.AddPrivateParents = true;
            options.CheckoutParent = true;
            options.NeedCheckPlatformPath = false;
            options.Recurse = bRecurse;
            options.SearchForPrivatePaths = bRecurse;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            string errorMessage = string.Empty;

            // result and checkouts are filled by the work delegate. result stays null if Add
            // throws, so the after-operation delegate returns on waiter.Exception before reading
            // it.
            WkAddResult result = null;
            IList checkouts = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                    {
                        result = Plastic.API.Add(pathsToAdd.ToArray(), options, out checkouts);
                        errorMessage = result.AfterTriggerMessage;
                    },
                /*afterOperationDelegate*/ delegate
                    {
                        progressControls.HideProgress();

                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        if (!String.IsNullOrEmpty(errorMessage))
                        {
                            // A non-empty message after the trigger is shown through
                            // ExceptionsHandler; the items were added, so the views below
                            // are still refreshed.
                            ExceptionsHandler.DisplayException(new Exception(errorMessage));
                        }

                        List<string> checkChanges = GetPathsToCheck(result.AddWkTreeNode);

                        if (showDynamicPendingChangesView != null)
                            showDynamicPendingChangesView.CheckChanges(checkChanges);

                        if(newIncomingChangesUpdater != null)
                            newIncomingChangesUpdater.Update(DateTime.Now);

                        if (itemsView != null)
                            itemsView.RefreshAndSelect();

                        window.RefreshView(ViewType.PendingChangesView);

                        if (endOperationDelegate != null)
                            endOperationDelegate();
                    });
        }

        /// <summary>
        /// Flattens every node the add returned, each one starting from its own RootPath.
        /// </summary>
        static List<string> GetPathsToCheck(AddWorkspaceTreeNode[] addWorkspaceTreeNode)
        {
            List<string> pathsRecursively = new List<string>();
            foreach (AddWorkspaceTreeNode node in addWorkspaceTreeNode)
            {
                AddPathsRecursively(node.Node, node.RootPath, pathsRecursively);
            }
            return pathsRecursively;
        }

        /// <summary>
        /// Adds the node's own path, then handles each child: files are added directly, and
        /// directories recurse so their contents follow them. Example: root "wk" with node "src",
        /// which holds file "a.cs" and directory "lib" containing "b.cs", yields wk/src,
        /// wk/src/a.cs, wk/src/lib and wk/src/lib/b.cs.
        /// </summary>
        static void AddPathsRecursively(
            WorkspaceTreeNode treeNode,
            string parentPath,
            List<string> pathList)
        {
            parentPath = Path.Combine(parentPath, treeNode.Name);
            pathList.Add(parentPath);
            if (!treeNode.HasChildren)
                return;
            foreach (WorkspaceTreeNode childNode in treeNode.Children)
            {
                string childPath = Path.Combine(parentPath, childNode.Name);
                if (childNode.RevInfo.Type == EnumRevisionType.enDirectory)
                {
                    // parentPath, not childPath, is passed because the recursive call appends the
                    // child's own name first.
                    AddPathsRecursively(childNode, parentPath, pathList);
                    continue;
                }
                pathList.Add(childPath);
            }
        }
    }
}
