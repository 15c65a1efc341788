/*
 * Holds the three values that SyncAttributeParser joins with '|' and splits back apart.
 */
using System;

namespace Codice.CM.Common.Sync
{
    public class SyncRepositoryMapping
    {
        public Guid RepositoryGuid;
        public string RepSpec;
        public string Url;
    }
}
