/*
 * Receives filtered changes one tree change node at a time, keyed by mount point and item id.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;

namespace Codice.Client.GameUI.Checkin.SameData
{
    public interface ISameDataInfoFiller
    {
        void AddFilteredChange(
            MountPointId mountId,
            object itemId,
            TreeChangedNode chgNode);
    }
}
