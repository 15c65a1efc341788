/*
 * Answers whether a path is in use by checking whether the workspace tree handler returns a node
 * for it. It reports the platform's directory separator, which is read once in the constructor.
 */
using System.IO;

using Codice.Client.Commands;
using static Codice.CM.Common.Merge.ConflictPath;

namespace Codice.Client.BaseCommands.Merge
{
    class CheckPathUsedInWorkspace : ICheckPathInUse
    {
        internal CheckPathUsedInWorkspace(IWorkspaceTreeHandler wkTreeHandler)
        {
            mPathSeparator = Path.DirectorySeparatorChar.ToString();
            mWorkspaceTreeHandler = wkTreeHandler;
        }

        bool ICheckPathInUse.IsPathInUse(string path)
        {
            return mWorkspaceTreeHandler.WkGetWorkspaceTreeNode(path) != null;
        }

        string ICheckPathInUse.GetPathSeparator()
        {
            return mPathSeparator;
        }

        IWorkspaceTreeHandler mWorkspaceTreeHandler;
        string mPathSeparator;
    }
}
