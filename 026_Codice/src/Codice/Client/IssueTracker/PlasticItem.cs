/*
 * An item's name, status and optional extended information. ExtendedInfo stays null unless the
 * three-argument constructor is used.
 */
using Codice.Utils;

namespace Codice.Client.IssueTracker
{
    public class PlasticItem
    {
        public string Name;
        public string Status;
        public string ExtendedInfo;

        public PlasticItem(string name, string status)
        {
            Name = name;
            Status = status;
        }

        /// <summary>
        /// Chains to the two-argument constructor, then adds ExtendedInfo.
        /// </summary>
        public PlasticItem(string name,
            string status, string extendedInfo) : this(name, status)
        {
            ExtendedInfo = extendedInfo;
        }
    }
}
