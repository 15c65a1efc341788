/*
 * Declares two ways to find a mount point together with its path, one from an extended transformer
 * rule and one from a mount point id. Both return a MountPointWithPath.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    public interface IMountPointFinder
    {
        MountPointWithPath GetMountPoint(ExtendedTransformerRule rule);
        MountPointWithPath GetMountPoint(MountPointId mountId);
    }
}
