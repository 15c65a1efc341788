/*
 * Plain data for one tracked event; EventModelSerialization writes and reads these properties in a
 * fixed binary order, and stores Application only for version 2.
 */
using System;

namespace CodiceApp.EventTracking
{
    public class EventModel
    {
        public short Version { get; set; }
        public Guid Guid { get; set; }
        public short Type { get; set; }
        public short Name { get; set; }
        public short Application { get; set; }
        public string ExtraInfo { get; set; }
        public bool IsAchievement { get; set; }
        public string BuildNumber { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
