/*
 * Reads filesystem nodes, either a directory's nodes as a list or a single node for one path.
 */
using System.Collections.Generic;

namespace Codice.Client.Common
{
    public interface IFsReader
    {
        List<FsNode> GetNodes(string directory);
        FsNode GetFsNodeFromPath(string path);
    }
}
