/*
 * Keeps the fast-export changesets in a table keyed by changeset id. A lookup for an id that was
 * never added returns null, and adding a second changeset with the same id replaces the first. The
 * class can also tell changeset 0 apart and log a warning when a merge is dropped because its
 * source changeset was not exported.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>
    /// The data the fast-export printers read: the changesets to export, their merges and the
    /// lookups the printers make over them.
    /// </summary>
    internal class FastExportCmdImpl
    {
        internal class FastExportChangeset
        {
            internal long ChangesetId;
            internal long BranchId;
            internal string BranchName;
            internal string Comment;
            internal SEID Owner;
            internal DateTime UtcTimeStamp;
            internal DateTime LocalTimeStamp;
            internal bool bFirstInBranch;
        }

        internal class Merge
        {
            internal FastExportChangeset SrcCset;
        }

        internal class ChangesetList
        {
            internal void Add(FastExportChangeset changeset)
            {
                // The indexer overwrites an existing entry with the same id instead of throwing as
                // Dictionary.Add would.
                mChangesets[changeset.ChangesetId] = changeset;
            }

            internal FastExportChangeset FindChangeset(long changesetId)
            {
                FastExportChangeset result;
                // TryGetValue leaves result null when the id is missing, so callers must check for
                // null.
                mChangesets.TryGetValue(changesetId, out result);
                return result;
            }

            readonly Dictionary<long, FastExportChangeset> mChangesets =
                new Dictionary<long, FastExportChangeset>();
        }

        /// <summary>
        /// Changeset 0 is recognised by its id alone.
        /// </summary>
        internal static bool IsChangeset0(FastExportChangeset csInfo)
        {
            return csInfo.ChangesetId == 0;
        }

        internal static void LogChangesetDiscarded(
            FastExportChangeset srcCset, FastExportChangeset dstCset)
        {
            // This only logs the warning; the caller still has to leave the merge out.
            mLog.WarnFormat(
                "Discarding merge from cs:{0} to cs:{1} because the source changeset wasn't exported",
                srcCset.ChangesetId, dstCset.ChangesetId);
        }

        static readonly ILog mLog = LogManager.GetLogger("fast-export");
    }
}
