using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// Shelves the changes of a workspace: the same steps as a checkin, but the changes are
    /// kept in a shelve instead of a new changeset.
    /// </summary>
    public class ShelveOperation : CheckinOperation
    {
        public ShelveOperation(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        protected override WkCheckInResult Confirm(CheckinOperationData ciOpData)
        {
            return mOpHandler.OpShelve(ciOpData);
        }
    }
}
