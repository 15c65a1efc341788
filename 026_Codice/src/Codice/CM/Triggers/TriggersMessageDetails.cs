/*
 * Holds a trigger message template and the flags that shape its title and description.
 */
using Codice.CM.Common;

namespace Codice.CM.Triggers
{
    public class TriggersMessageDetails
    {
        public string Message { get; set; }
        public bool NeedsCheckinSection { get; set; }
        public bool IsCreated { get; set; }
        public bool IsDeleted { get; set; }
    }
}
