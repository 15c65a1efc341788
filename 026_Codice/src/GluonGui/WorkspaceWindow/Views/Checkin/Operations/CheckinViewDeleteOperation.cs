/*
 * Deletes selected private items from disk after the user confirms, then refreshes the explorer
 * and check-in views. The public DeletePrivate shows an alert, records which path the view should
 * select afterwards, and shows progress. A background waiter then sorts the selection with
 * ChangeInfoInvertedPathComparer and deletes each entry through the internal DeletePrivate
 * overload. Back on the completion delegate, AfterDelete restores the selection and refreshes the
 * views, unless the waiter captured an exception, which is displayed instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;


namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public static class CheckinViewDeleteOperation
    {
        /// <summary>
        /// Lets the calling view choose which path to reselect once the deleted items disappear
        /// from the tree.
        /// </summary>
        public interface ISelectItem
        {
            string GetPathToSelect(List<ChangeInfo> selection);

            void SetPathToSelect(string pathToSelect);
        }

        public static void DeletePrivate(
            List<ChangeInfo> selection,
            IProgressControls progressControls,
            ViewHost viewHost,
            ISelectItem selectItems,
            Codice.Client.Common.GuiMessage.IGuiMessage guiMessage)
        {
            if (!DeleteObjectsAlert.ShowAlert(selection.Count))
                return;

            // Computed before any deletion starts, while the selected items still exist; a null
            // selectItems skips selection handling entirely.
            string pathToSelect = selectItems == null ? null :
                selectItems.GetPathToSelect(selection);

            progressControls.ShowProgress(selection.Count == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingObjectsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingObjectsPlural, selection.Count));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Sorting the caller's list in place, in descending path order, puts
                    // "/ws/dir/file" ahead of "/ws/dir", so children are deleted before their
                    // parent directory.
                    selection.Sort(
                        new ChangeInfoInvertedPathComparer());

                    foreach (ChangeInfo selectedItem in selection)
                    {
                        DeletePrivate(
                            selectedItem.GetFullPath(),
                            selectedItem.IsDirectory);
                    }
                },
                delegate
                {
                    // Progress is hidden first so it is cleared on both the failure and the
                    // success path.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    AfterDelete(viewHost, selectItems, pathToSelect);
                });
        }

        /// <summary>
        /// Picks the directory or file deletion call from the item's flag; it is also the per-item
        /// step of the public overload.
        /// </summary>
        internal static void DeletePrivate(string path, bool isDirectory)
        {
            if (isDirectory)
            {
                BaseServices.DeleteDirectory(path);
                return;
            }

            BaseServices.DeleteFile(path);
        }

        static void AfterDelete(
            ViewHost viewHost, ISelectItem selectTreeNode, string pathToSelect)
        {
            // The selection is only restored when a selector was supplied and it produced a path.
            if (selectTreeNode != null && pathToSelect != null)
                selectTreeNode.SetPathToSelect(pathToSelect);

            viewHost.RefreshView(ViewType.WorkspaceExplorerView);
            viewHost.RefreshView(ViewType.CheckinView);
        }
    }

    public class ChangeInfoInvertedPathComparer : IComparer<ChangeInfo>
    {
        public int Compare(ChangeInfo x, ChangeInfo y)
        {
            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return -1;
            }

            // Negating the case-insensitive result reverses the order: "a" versus "a/b" compares
            // negative, so the negated value puts "a/b" first.
            return -mComparer.Compare(x.GetFullPath(), y.GetFullPath());
        }

        protected static IComparer mComparer =
            new CaseInsensitiveComparer();
    }
}
