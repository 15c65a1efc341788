/*
 * Orders match candidates by a column key. The key is compared with the localized header names for
 * source path, destination path, similarity, and date modified, so callers must pass text in the
 * current UI language. An unrecognized key makes every pair compare as 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class MatchComparer : IComparer<ChangeInfo>
    {
        public MatchComparer(string key)
        {
            mKey = key;
        }

        /// <summary>
        /// The key is resolved on every call, so one comparison may perform up to four localized
        /// string lookups.
        /// </summary>
        int IComparer<ChangeInfo>.Compare(ChangeInfo x, ChangeInfo y)
        {
            if (mKey == PlasticLocalization.GetString(
                    PlasticLocalization.Name.SrcPathColumn))
            {
                // Ordinal comparison is case-sensitive: "B" sorts before "a".
                return mStringComparer.Compare(x.OldPath, y.OldPath);
            }

            if (mKey == PlasticLocalization.GetString(
                    PlasticLocalization.Name.DstPathColumn))
            {
                return mStringComparer.Compare(x.Path, y.Path);
            }

            if (mKey == PlasticLocalization.GetString(
                    PlasticLocalization.Name.SimilarityColumn))
            {
                // Ascending by similarity. For example, 0.8 compared with 0.95 returns -1, and
                // equal values return 0.
                if (x.SimilarityPerUnit < y.SimilarityPerUnit)
                    return -1;

                if (x.SimilarityPerUnit > y.SimilarityPerUnit)
                    return 1;

                return 0;
            }

            if (mKey == PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateModifiedColumn))
            {
                // Ascending by the date that SearchMatchesOperation reports for each match.
                DateTime xDate = SearchMatchesOperation.GetMatchDateModified(x);
                DateTime yDate = SearchMatchesOperation.GetMatchDateModified(y);
                return xDate.CompareTo(yDate);
            }

            return 0;
        }

        string mKey;
        StringComparer mStringComparer = StringComparer.Ordinal;
    }
}
