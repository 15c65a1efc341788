/*
 * Wires up the printing of an ls result. For both a selector tree and a workspace tree it builds
 * one NodePrinter from the workspace, the name pattern, the options and the shared
 * BranchInfoRetriever. It then hands that printer to the matching tree printer, which starts
 * printing at the root.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Ls
{
    static class LsCmdPrinter
    {
        internal static void PrintSelectorTree(
            ICmdNotifier notifier,
            TreeContent treeContent,
            LsSelectorPrinterParams printerParams,
            BranchInfoRetriever branchRetriever)
        {
            NodePrinter printer = new NodePrinter(
                printerParams.WkInfo,
                printerParams.Pattern,
                printerParams.LsPrinterOptions,
                branchRetriever,
                notifier);

            SelectorTreePrinter treePrinter = new SelectorTreePrinter(
                treeContent,
                printerParams.WkInfo,
                printer,
                printerParams.LsPrinterOptions);

            // The selector printer starts from the content's root tree and gets both the workspace
            // path and the repository path of that root.
            treePrinter.Print(
                treeContent.Tree,
                printerParams.WkPath,
                printerParams.CmPath);
        }

        internal static void PrintWorkspaceTree(
            ICmdNotifier notifier,
            WorkspaceTreeNode root,
            LsWorkspacePrinterParams printerParams,
            BranchInfoRetriever branchRetriever)
        {
            NodePrinter printer = new NodePrinter(
                printerParams.WkInfo,
                printerParams.Pattern,
                printerParams.LsPrinterOptions,
                branchRetriever,
                notifier);

            WorkspaceTreePrinter treePrinter = new WorkspaceTreePrinter(
                printerParams.WkInfo,
                printer,
                printerParams.LsPrinterOptions);

            // Workspace trees carry a single path, taken from LsWorkspacePrinterParams.Path.
            treePrinter.Print(root, printerParams.Path);
        }
    }
}
