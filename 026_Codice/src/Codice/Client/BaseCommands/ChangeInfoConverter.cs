using Codice.CM.Common.Checkin.Changes;
using Codice.CM.Common.Checkin.Sync.ChangesApplier;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Identity conversion, since the applier already works on ChangeInfo.
    /// </summary>
    public class ChangeInfoConverter : IChangeInfoConverter<ChangeInfo>
    {
        public ChangeInfo Convert(ChangeInfo change)
        {
            return change;
        }
    }
}
