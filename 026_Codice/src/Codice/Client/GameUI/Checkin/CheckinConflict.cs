/*
 * Describes one checkin conflict on an item of a mount; mount and item are fixed at construction,
 * while description, action text and severity are set afterwards.
 */
using Codice.Client.Commands;

namespace Codice.Client.GameUI.Checkin
{
    public class CheckinConflict
    {
        public string Description;
        public string ActionMessage;
        public ConflictSeverity Severity;

        public readonly MountPoint Mount;
        public readonly object ItemId;

        public CheckinConflict(MountPoint mount, object itemId)
        {
            Mount = mount;
            ItemId = itemId;
       }
    }
}
