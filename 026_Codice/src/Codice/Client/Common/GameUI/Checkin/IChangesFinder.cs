/*
 * Gets checkin data for an item, and whether the item changed, by mount point and an untyped item
 * id.
 */
using Codice.Client.Commands.Mount;

namespace Codice.Client.Common.GameUI.Checkin
{
    public interface IChangesFinder
    {
        GameUICheckinItemData GetCiData(
            MountPointId mountId,
            object itemId);

        bool IsItemChanged(
            MountPointId mountId,
            object itemId);
    }
}
