/*
 * Extends checkin item data with client-side flags for file, link and transformed missing parent,
 * and a local UTC timestamp in ticks.
 */
using System;

namespace Codice.Client.Commands.CheckIn
{
    public class ClientCheckinItemData : Codice.CM.Common.Tree.CheckinItemData
    {
        public bool bFile;
        public bool bLink = false;

        public UInt64 UtcLocalFileTimeTicks = 0L;

        public bool bIsTrasnsformedMissingParent = false;
    }
}
