/*
 * Mac directory listings go straight to the shared Unix reader, with no caching or native
 * traversal.
 */
using System.Collections.Generic;

namespace Codice.Client.Common.FsNodeReaders
{
    public class MacFsNodeReader : FsReader.IFsNodeReader
    {
        List<FsNode> FsReader.IFsNodeReader.GetDirectoryChildren(string directory)
        {
            return UnixFsNodeReader.GetDirectoryChildren(directory);
        }
    }
}
