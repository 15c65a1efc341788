/*
 * Declares one question, IsDeleted, asked per mount point and item id; the item id is typed as
 * object.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;

namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    public interface ITransformerDeleteFinder
    {
        bool IsDeleted(MountPointId mountId, object itemId);
    }
}
