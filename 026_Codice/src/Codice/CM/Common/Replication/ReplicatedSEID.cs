/*
 * Flattens an SEID into public data and group-flag fields, alongside a database id and a display
 * name.
 */
using System;

namespace Codice.CM.Common.Replication
{
    /// <summary>
    /// SEID object with the database id
    /// </summary>
    [System.Serializable()]
    public class ReplicatedSEID
    {
        public string data;

        public bool bIsGroup;

        public long Id;

        public string name;

        /// <summary>
        /// seid must be non-null; its Data and IsGroup are read once, at construction.
        /// </summary>
        public ReplicatedSEID(long id, SEID seid, string name)
        {
            this.data = seid.Data;
            this.Id = id;
            this.bIsGroup = seid.IsGroup;
            this.name = name;
        }
    }
} //namespace Codice.CM.Common.Replication
