/*
 * Immutable snapshot of a lock on one item: its repository and item, the destination and holder
 * branch/revision pairs, status, path, owner data, workspace name and a UTC tick value. Every
 * field is readonly and set only by the constructor.
 */
using System;

namespace Codice.CM.Common
{
    public class LockInfo
    {
        public readonly RepId RepId;
        public readonly long ItemId;
        public readonly Guid ItemGuid;
        public readonly long DestinationBranchId;
        public readonly long DestinationRevisionId;
        public readonly long HolderBranchId;
        public readonly long HolderRevisionId;
        public readonly LockStatus Status;
        public readonly string CmPath;
        public readonly string SEIDData;
        public readonly string WkName;
        public readonly long UtcTicks;

        public LockInfo(RepId repId, long itemId, Guid itemGuid, long destinationBranchId, long destinationRevisionId, long holderBranchId, long holderRevisionId, LockStatus status, string cmPath, string seidData, string wkName, long utcTicks)
        {
            RepId = repId;
            ItemId = itemId;
            ItemGuid = itemGuid;
            DestinationBranchId = destinationBranchId;
            DestinationRevisionId = destinationRevisionId;
            HolderBranchId = holderBranchId;
            HolderRevisionId = holderRevisionId;
            Status = status;
            CmPath = cmPath;
            SEIDData = seidData;
            WkName = wkName;
            UtcTicks = utcTicks;
        }

        /// <summary>
        /// Backed by a byte, so a stored status must be 0 or 1 to map to a named member.
        /// </summary>
        public enum LockStatus : byte
        {
            Locked = 0,
            Retained = 1
        }
    }
}
