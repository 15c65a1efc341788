using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Prints the items of a checked in (or shelved) changes tree, one a line: the status (AD,
    /// CH, DE, MV) and the workspace path. Nodes that only hold changed children, and the source
    /// side of moves, are not printed.
    /// </summary>
    internal class CheckinNodePrinter
    {
        internal CheckinNodePrinter(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        internal void PrintResults(TreeChangedNode tree, WorkspaceInfo wkInfo)
        {
            if (tree == null || mNotifier == null)
                return;

            Print(tree, wkInfo.ClientPath);
        }

        void Print(TreeChangedNode node, string wkPath)
        {
            if (IsPrintable(node))
            {
                string status = NodeStatusMachineReadable.GetReadableStatus(node);
                string path = node.GetClientPath(wkPath);

                mNotifier.NotifyRawMessage(
                    string.Format("{0} {1}", status, path), "CI_NODE", status, path);
            }

            for (int i = 0; i < node.ChildrenCount; i++)
                Print(node.GetChildAt(i), wkPath);
        }

        static bool IsPrintable(TreeChangedNode node)
        {
            if (node.MovedSrc)
                return false;

            if (!node.Normal)
                return true;

            return node.CheckedOut && !(node.IsDirectory() && node.HasChildren);
        }

        readonly ICmdNotifier mNotifier;
    }
}
