/*
 * Builds the name-extraction delegates that BuildMetaPairFinderFunction uses to match an item with
 * its .meta counterpart. Each delegate returns the path of one node type, and null when the node
 * is null or not of that type.
 */
using System;

using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using ReportLine = Codice.Client.BaseCommands.ReportLine;

using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.WorkspaceWindow
{
    public static class BuildGetNodeNameFunction
    {
        /// <summary>
        /// Any node that is not a PendingChangeInfo yields null, which the pair finders treat as
        /// having no pair, so mixed trees can be searched safely with one delegate.
        /// </summary>
        public static Func<IPlasticTreeNode, string> ForPendingChangeInfo()
        {
            return delegate(IPlasticTreeNode node) {
                PendingChangeInfo pendingChangeInfo = node as PendingChangeInfo;
                if (pendingChangeInfo == null)
                    return null;

                return pendingChangeInfo.Item;
            };
        }

        public static Func<IPlasticTreeNode, string> ForIncomingChangeInfo()
        {
            return delegate(IPlasticTreeNode node) {
                IncomingChangeInfo incomingChangeInfo = node as IncomingChangeInfo;
                if (incomingChangeInfo == null)
                    return null;

                return incomingChangeInfo.GetPath();
            };
        }

        public static Func<IPlasticTreeNode, string> ForMergeChangeInfo()
        {
            return delegate(IPlasticTreeNode node) {
                MergeChangeInfo mergeChangeInfo = node as MergeChangeInfo;
                if (mergeChangeInfo == null)
                    return null;

                return mergeChangeInfo.GetPath();
            };
        }

        /// <summary>
        /// The table variants take the row type directly, so only a null row yields null; a null or
        /// empty path then makes ForTable report no pair.
        /// </summary>
        public static Func<ErrorMessage, string> ForErrorMessage()
        {
            return delegate(ErrorMessage node) {
                if (node == null)
                    return null;

                return node.Path;
            };
        }

        public static Func<ReportLine, string> ForReportLine()
        {
            return delegate(ReportLine node) {
                if (node == null)
                    return null;

                return node.ItemPath;
            };
        }
    }
}
