/*
 * Adds to CheckinItemData a UTC local time field that starts at DateTime.MinValue.
 */
using System;

using Codice.CM.Common.Tree;

namespace Codice.Client.Common.GameUI.Checkin
{
    public class GameUICheckinItemData : CheckinItemData
    {
        public GameUICheckinItemData() { }

        public DateTime LocalTimeUtc = DateTime.MinValue;
    }
}
