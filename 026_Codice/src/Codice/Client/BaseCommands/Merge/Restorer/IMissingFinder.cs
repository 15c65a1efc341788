/*
 * Declares one lookup: given the id of a mount point, an implementer returns the MountMissingInfo
 * for that mount.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands.Merge.Restorer.Finder;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    public interface IMissingFinder
    {
        MountMissingInfo GetMountMissingInfo(MountPointId mountId);
    }
}
