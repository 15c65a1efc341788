/*
 * Declares a MovedInfo lookup by mount point and item id in the Try pattern: a bool result with
 * the info as an out parameter. It also declares GetMovedCount, which returns an int count.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    public interface IMovedFinder
    {
        bool TryGetMovedInfo(MountPointId mountId, object itemId, out MovedInfo mvInfo);
        int GetMovedCount();
    }
}
