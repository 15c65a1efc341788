/*
 * Contract for a checkin operation: Run executes it with the given parameters and returns a
 * CheckinResult, and separate members cancel it and read its CheckinStatus.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands.CheckIn
{
    public interface ICheckinOperation
    {
        CheckinResult Run(
            CheckinParams checkinParams);

        void Cancel();

        CheckinStatus GetCheckinStatus();
    }
}
