/*
 * Low-level shelve operations shared by the shelveset commands. It runs a shelve check-in through
 * ShelveOperation and deletes a shelve by its number.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.BaseCommands.CheckIn;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public static class ShelvesetCommon
    {
        /// <summary>
        /// The notifier may be null, which is how Shelveset.Create asks for a silent shelve.
        /// </summary>
        public static CheckinResult RunShelveOperation(
            CheckinParams ciParams,
            ICmdNotifier notifier)
        {
            ShelveOperation operation = new ShelveOperation(notifier);
            return operation.Run(ciParams);
        }

        /// <summary>
        /// Shelve numbers below 1 are rejected. A valid number maps to a negative changeset id, for
        /// example 3 to -3, and must already exist. The result is whatever DeleteChangeset reports.
        /// </summary>
        public static bool Delete(RepositoryInfo repInfo, long shelveId)
        {
            if(shelveId < 1)
            {
                throw new CmClientException("SHELVE_ID_GREATER_THAN_ZERO");
            }

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            long changesetId = -shelveId;

            if (itemHandler.GetChangesetInfo(repInfo.Id, changesetId) == null)
            {
                throw new CmException("SHELVE_DOESNTEXIST", shelveId);
            }

            return itemHandler.DeleteChangeset(repInfo.Id, changesetId);
        }
    }
}
