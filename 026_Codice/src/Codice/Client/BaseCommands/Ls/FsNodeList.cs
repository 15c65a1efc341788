/*
 * Holds the file system entries that FsReader read for one path, so the ls printers can look up
 * and drop entries by name. A null node list acts as empty, and FindNode then gives
 * FsNode.Missing.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Ls
{
    internal class FsNodeList
    {
        internal static FsNodeList Get(string path)
        {
            FsNodeList result = new FsNodeList();
            FsReader reader = new FsReader();
            result.mFsNodes = reader.GetNodes(path);
            return result;
        }

        internal void RemoveNode(string name)
        {
            if (mFsNodes == null)
                return;

            for (int i = 0; i < mFsNodes.Count; i++)
            {
                // Matching here uses PathHelper.IsSameCleanPath, unlike the plain string
                // comparison in FindNode, and only the first match is removed.
                if (PathHelper.IsSameCleanPath(mFsNodes[i].Name, name))
                {
                    mFsNodes.RemoveAt(i);
                    return;
                }
            }
        }

        internal FsNode FindNode(string entry)
        {
            if (mFsNodes == null)
                return FsNode.Missing;

            foreach (FsNode fsNode in mFsNodes)
            {
                if (entry == fsNode.Name)
                    return fsNode;
            }

            return FsNode.Missing;
        }

        internal IEnumerable<FsNode> Get()
        {
            // Returns a new empty list when nothing was read, so callers can always enumerate the
            // result.
            return mFsNodes != null ? mFsNodes : new List<FsNode>();
        }

        IList<FsNode> mFsNodes;
    }
}
