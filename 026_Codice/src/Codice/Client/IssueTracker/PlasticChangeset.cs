/*
 * Data holder for changeset details, its items and child changesets. Ids default to -1, the Guid
 * to Guid.Empty and Comment to "".
 */
using System;
using System.Collections.Generic;

using Codice.Utils;

namespace Codice.Client.IssueTracker
{
    public class PlasticChangeset
    {
        public Guid Guid = Guid.Empty;
        public long Id = -1;
        public long PrevCsetId = -1;
        public string Repository;
        public string Owner;
        public DateTime Date;
        public string Branch;
        public string Comment = "";
        public string RepositoryServer;

        /// <summary>
        /// Null until assigned, unlike Children, which starts as an empty list.
        /// </summary>
        public PlasticItem[] Items;
        public List<PlasticChangeset> Children = new List<PlasticChangeset>();
    }
}
