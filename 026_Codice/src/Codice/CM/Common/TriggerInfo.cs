/*
 * Serializable ObjectInfo carrying a trigger's id, name, type, event type, path and filter, with
 * Position starting at -1 until it is set.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class TriggerInfo : ObjectInfo
    {
        public Int64 Id;
        public string Name;
        public EnumTriggerType Type;
        public EnumTriggerEventType EventType;
        public string Path;
        public string Filter;

        public int Position = -1;
    }
}
