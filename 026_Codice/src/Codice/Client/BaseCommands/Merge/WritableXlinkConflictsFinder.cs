/*
 * Answers whether an xlink has a resolved writable xlink conflict in a merge result. The
 * constructor keeps only the conflict list. The lookup index, keyed by each resolved conflict's
 * source xlink GUID, is built on the first query for a writable xlink. After that the list is
 * released, so later queries use only the index.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    internal class WritableXlinkConflictsFinder
    {
        internal WritableXlinkConflictsFinder(MergeResult merges)
        {
            if (merges != null && merges.ResultConflicts != null)
                mWritableXlinkConflicts = merges.ResultConflicts.WritableXlinkConflicts;
        }

        internal bool TryGetWritableXlinkConflict(Xlink xlink, out ClientWritableXlinkConflict conflict)
        {
            conflict = null;

            // Non-writable xlinks return false without building the index.
            if (!xlink.Writable)
                return false;

            if (mInvolvedXlinks == null)
                Initialize();

            return mInvolvedXlinks.TryGetValue(xlink.GUID, out conflict);
        }

        void Initialize()
        {
            mInvolvedXlinks = new Dictionary<Guid, ClientWritableXlinkConflict>();

            // With no conflicts in the merge result, the index stays empty and every lookup
            // returns false.
            if (mWritableXlinkConflicts == null)
                return;

            foreach (ClientWritableXlinkConflict conflict in mWritableXlinkConflicts)
            {
                if (!conflict.IsResolved())
                    continue;

                // Dictionary.Add throws if two resolved conflicts share a source xlink GUID.
                mInvolvedXlinks.Add(conflict.Src.Xlink.GUID, conflict);
            }

            // Releasing the list keeps the index from being rebuilt and frees the conflicts that
            // are no longer needed.
            mWritableXlinkConflicts = null;
        }

        Dictionary<Guid, ClientWritableXlinkConflict> mInvolvedXlinks;
        MergeConflictArray mWritableXlinkConflicts;
    }
}
