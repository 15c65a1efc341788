using Codice.CM.Common.Checkin.Changes;
using Codice.CM.Common.Checkin.Sync.ChangesApplier;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Intentionally empty: applied ChangeInfo objects need no update.
    /// </summary>
    public class ChangeInfoUpdater : IChangeUpdater<ChangeInfo>
    {
        public void UpdateChange(ChangeInfo change)
        {
        }
    }
}
