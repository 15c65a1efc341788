/*
 * Obliterates a workspace item through the operations handler, after checking that the item and
 * its parent directory exist and that the directory is not checked out.
 */
using System.IO;

using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;


namespace Codice.Client.BaseCommands
{
    public class ObliterateCmdImpl : CmdImpl
    {
        public ObliterateCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void Obliterate(string path, string comment, bool bCreateNewRev)
        {
            // The path is normalized first, so the node lookups and the parent-directory split
            // work on the same form.
            path = Codice.Client.Common.Platform.GetPath(path);

            IWorkspaceTreeHandler wkTreeHandler = Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler();

            WorkspaceTreeNode itemWkNode = wkTreeHandler.WkGetWorkspaceTreeNode(path);

            if (itemWkNode == null)
                throw new CmException("ITEM_NOT_FOUND", path);

            // The parent is taken from the path text, for example "c:\wk\src\a.cs" gives
            // "c:\wk\src".
            string dirPath = Path.GetDirectoryName(path);

            WorkspaceTreeNode dirWkNode = wkTreeHandler.WkGetWorkspaceTreeNode(dirPath);

            if (dirWkNode == null)
                throw new CmException("ITEM_NOT_FOUND", dirPath);

            // The directory that holds the item must be checked in, or an ELEMENT_IS_NOT_CI error
            // is thrown naming the directory.
            if (dirWkNode.RevInfo.CheckedOut)
                throw new CmException("ELEMENT_IS_NOT_CI", dirPath);

            CmConnection.Get().GetOperationsHandler().OpObliterate(path, bCreateNewRev);
        }
    }
}
