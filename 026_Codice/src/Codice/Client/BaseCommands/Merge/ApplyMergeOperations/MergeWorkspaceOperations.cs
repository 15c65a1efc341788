/*
 * Wraps the IOperationsHandler given at construction and forwards xlink, file-system protection,
 * checkout, locking and copy requests to it. Every method passes its arguments through unchanged,
 * except OpCopy, which drops the workspace info and hands over only the copied nodes. The class
 * keeps no state besides the handler, so any call order is whatever the handler itself requires.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    class MergeWorkspaceOperations
    {
        /// <summary>
        /// The handler is the single target of every call and is never replaced after construction.
        /// </summary>
        internal MergeWorkspaceOperations(
            IOperationsHandler operationsHandler)
        {
            mOperationsHandler = operationsHandler;
        }

        internal void UpdateXlinkExpansionRules(
            string xlinkPath, IList<ExpansionRule> rules)
        {
            mOperationsHandler.UpdateXlinkExpansionRules(xlinkPath, rules);
        }

        internal void OpSetItemFsProtection(
            IList<string> paths, IList<int> fsProtections)
        {
            mOperationsHandler.OpSetItemFsProtection(paths, fsProtections);
        }

        internal void OpCheckout(string[] paths, OpCheckoutOptions options)
        {
            mOperationsHandler.OpCheckout(paths, options);
        }

        internal void EditXlinks(List<string> paths, List<Commands.Xlinks.ClientXlink> xlinks)
        {
            mOperationsHandler.EditXlinks(paths, xlinks);
        }

        internal void CreateXlink(string path, Commands.Xlinks.ClientXlink xlink, int itemFsProtection)
        {
            mOperationsHandler.CreateXlink(path, xlink, itemFsProtection);
        }

        internal void LockCopiedItems(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            mOperationsHandler.LockCopiedItems(wkInfo, paths, revInfos);
        }

        internal void UnLockItems(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<RevisionInfo> revInfos)
        {
            mOperationsHandler.UnLockItems(
                wkInfo, paths, revInfos);
        }

        internal void OpCopy(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            IList<Client.Commands.WkTree.WorkspaceTreeNode> copiedWkNodes)
        {
            // The wkInfo argument is not used; the handler receives only the node list.
            mOperationsHandler.OpCopy(copiedWkNodes);
        }

        IOperationsHandler mOperationsHandler;
    }
}
