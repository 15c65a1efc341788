/*
 * Reverts each path in one of two ways. A changed file that is not checked out gets a forced,
 * silent update. A checked-out item is collected, and all collected items are undone together in
 * one undo-checkout at the end. Cloaked paths are skipped without a message. Per-path failures go
 * to NotifyException, so the loop continues over the remaining paths.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class UndoChangeCmdImpl : CmdImpl
    {
        protected UpdateCmdImpl updImpl;

        public UndoChangeCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public void UndoChange(string[] paths)
        {
            CloakedFilesFilter cloakedFilter = new CloakedFilesFilter(
                GlobalConfig.Instance, true);

            List<string> itemsNeedUnco = new List<string>();

            updImpl = new UpdateCmdImpl(mCmdNotifier);

            foreach (string firstPath in paths)
            {
                string path = Platform.GetPath(firstPath);

                if (cloakedFilter.IsCloaked(path))
                    continue;

                DoUndoChange(path, itemsNeedUnco);
            }

            if (itemsNeedUnco.Count > 0)
                ResolvePendingUnDoCo(itemsNeedUnco);
        }

        void DoUndoChange(string path, IList<string> itemsNeedUnco)
        {
            try
            {
                bool isFile = File.Exists(path);
                if (!isFile && !Directory.Exists(path))
                    throw new CmException("ITEM_NOT_FOUND", path);

                IWorkspaceTreeHandler handler = CmConnection.Get().GetWorkspaceTreeHandler();

                WorkspaceTreeNode firstNode = handler.GetWorkspaceTree(path);

                if (firstNode == null)
                    throw new CmException("CMD_ERROR_PRIVATE_ITEM", path);

                // Checked-out items are deferred to the batch undo instead of being updated here.
                if (firstNode.RevInfo.CheckedOut)
                {
                    itemsNeedUnco.Add(path);
                    return;
                }

                bool hasChanged = ChangedFileChecker.IsChanged(firstNode.LocalInfo, path, false);

                // Directories and unchanged files are rejected with CMD_ERROR_ITEM_IN_CI.
                if (!isFile || !hasChanged)
                    throw new CmException("CMD_ERROR_ITEM_IN_CI", path);

                UpdateFlags updFlags = UpdateFlags.Forced | UpdateFlags.Silent;

                updImpl.Update(path, updFlags);

                DisplayObject(path);
            }
            catch (Exception ex)
            {
                NotifyException(ex, path);
            }
        }

        void ResolvePendingUnDoCo(IList<string> itemsNeedUnco)
        {
            if (itemsNeedUnco == null || itemsNeedUnco.Count == 0)
                return;

            IWorkspaceHandler handler = CmConnection.Get().GetWorkspaceHandler();

            // The workspace is taken from the first path and used for the whole batch.
            WorkspaceInfo wi = handler.GetWorkspaceFromPath(itemsNeedUnco[0]);

            UndoCheckoutCmdImpl impl = new UndoCheckoutCmdImpl(wi, mCmdNotifier, null);
            impl.UndoCheckout(itemsNeedUnco, null, UndoCheckoutModifiers.None);
        }
    }
}
