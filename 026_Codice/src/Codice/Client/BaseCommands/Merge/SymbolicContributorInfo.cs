/*
 * Holds a merge contributor's details and formats its changesets as specs: the plain changeset
 * always gets "cs:", while the revision changeset gets "vcs:" when IsVirtualRevisionChangeset is
 * set.
 */
using System;

namespace Codice.Client.BaseCommands.Merge
{
    internal class SymbolicContributorInfo
    {
        internal string GetChangesetSpec()
        {
            return GetChangesetSpec(Changeset, false);
        }

        internal string GetRevisionChangesetSpec()
        {
            return GetChangesetSpec(RevisionChangeset, IsVirtualRevisionChangeset);
        }

        /// <summary>
        /// Changeset 42 gives "cs:42", or "vcs:42" when marked virtual.
        /// </summary>
        string GetChangesetSpec(long changesetId, bool isVirtualChangset)
        {
            string prefix = isVirtualChangset ? "vcs:" : "cs:";
            return prefix + changesetId;
        }

        public string Path;
        public bool IsVirtualRevisionChangeset;
        public long Changeset;
        public long RevisionChangeset;
        public string Branch;
        public DateTime TimeStamp;
        public string Owner;
        public string Comment;
    }
}
