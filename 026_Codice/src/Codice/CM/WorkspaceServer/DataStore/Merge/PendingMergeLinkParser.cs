/*
 * Converts between a mount with its pending merge links and a one-line text form, "mount:ID#SPEC
 * merged from: TYPE [BASE] SOURCE, ...", which is used as the target line of the merge progress
 * file. Parse splits at the first " merged from: ", hands the left part to MountPointParser and
 * splits the rest into comma-separated links. GetString builds the same shape in reverse.
 * MergeTypeParser maps merge type names to enum values in both directions.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public class PendingMergeLinkParser
    {
        public static IList<PendingMergeLink> Parse(
            string line, out MountPoint mount)
        {
            // IndexOf returns -1 when the key is absent, and the following Substring(0, -1) then
            // throws ArgumentOutOfRangeException.
            int mergedFromKeyIndex = line.IndexOf(MERGED_FROM_KEY);

            mount = MountPointParser.Parse(
               line.Substring(0, mergedFromKeyIndex));

            line = line.Substring(mergedFromKeyIndex + MERGED_FROM_KEY.Length);

            return GetPendingMergeLinks(line);
        }

        public static string GetString(
            MountPoint mount,
            IList<PendingMergeLink> pendingLinks)
        {
            // Null or empty link lists give an empty string that carries no mount text at all.
            if (pendingLinks == null || pendingLinks.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.Append(MountPointParser.GetString(mount));

            sb.Append(MERGED_FROM_KEY);

            bool bIsFirst = true;

            foreach (PendingMergeLink link in pendingLinks)
            {
                if (!bIsFirst)
                    sb.Append(", ");

                sb.Append(MergeTypeParser.Compose(link.MergeType));
                // A base of -1 means there is no base changeset, so it is left out; source 7 gives
                // "Merge 7" without a base and "Merge 3 7" with base 3.
                if (link.BaseChangesetId != -1)
                {
                    sb.Append(" ").Append(link.BaseChangesetId);
                }
                sb.Append(" ").Append(link.SourceChangesetId);
                bIsFirst = false;
            }

            return sb.ToString();
        }

        static IList<PendingMergeLink> GetPendingMergeLinks(string line)
        {
            IList<PendingMergeLink> pendingLinks 
                = new List<PendingMergeLink>();

            // Splitting on commas leaves a leading space on every link after the first; the
            // RemoveEmptyEntries space split below absorbs it.
            string[] links = line.Split(',');

            long baseChangesetId;
            long sourceChangesetId;

            foreach(string link in links)
            {
                baseChangesetId = -1;
                sourceChangesetId = -1;

                MergeType type;

                string[] ids = link.Split(new char[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries);

                // Two fields mean type and source, and three mean type, base and source; any other
                // count drops the link without error, while Int64.Parse throws on a non-numeric
                // id.
                switch (ids.Length)
                {
                    case 2:
                        type = MergeTypeParser.Parse(ids[0]);
                        sourceChangesetId = Int64.Parse(ids[1]);
                        break;
                    case 3:
                        type = MergeTypeParser.Parse(ids[0]);
                        baseChangesetId = Int64.Parse(ids[1]);
                        sourceChangesetId = Int64.Parse(ids[2]);
                        break;
                    default:
                        continue;
                }

                PendingMergeLink pendingLink =
                    new PendingMergeLink(baseChangesetId, sourceChangesetId,
                        type);

                pendingLinks.Add(pendingLink);
            }
            return pendingLinks;
        }

        /// <summary>
        /// Parse splits on the first occurrence of this key, so the mount text before it must not
        /// contain it.
        /// </summary>
        public static string MERGED_FROM_KEY = " merged from: ";
    }

    static class MergeTypeParser
    {
        const string MERGE_KEY = "Merge";
        const string CHERRYPICKING_KEY = "Cherrypicking";
        const string INTERVAL_CHERRY_KEY = "IntervalCherrypick";
        const string CHERRYPICKING_SUBTRACTIVE_KEY = "CherrypickSubtractive";
        const string INTERVAL_SUBTRACTIVE_KEY = "IntervalSubtractive";

        /// <summary>
        /// Unknown names fall back to Merge instead of throwing; note that
        /// IntervalCherrypickSubtractive is stored as "IntervalSubtractive".
        /// </summary>
        internal static MergeType Parse(string typeStr)
        {
            switch (typeStr)
            {
                case MERGE_KEY:
                    return MergeType.Merge;
                case CHERRYPICKING_KEY:
                    return MergeType.Cherrypicking;
                case INTERVAL_CHERRY_KEY:
                    return MergeType.IntervalCherrypick;
                case CHERRYPICKING_SUBTRACTIVE_KEY:
                    return MergeType.CherrypickSubtractive;
                case INTERVAL_SUBTRACTIVE_KEY:
                    return MergeType.IntervalCherrypickSubtractive;
            }
            return MergeType.Merge;
        }

        /// <summary>
        /// Inverse of Parse; any enum value not listed is written as "Merge".
        /// </summary>
        internal static string Compose(MergeType type)
        {
            switch(type)
            {
                case MergeType.Merge:
                    return MERGE_KEY;
                case MergeType.Cherrypicking:
                    return CHERRYPICKING_KEY;
                case MergeType.IntervalCherrypick:
                    return INTERVAL_CHERRY_KEY;
                case MergeType.CherrypickSubtractive:
                    return CHERRYPICKING_SUBTRACTIVE_KEY;
                case MergeType.IntervalCherrypickSubtractive:
                    return INTERVAL_SUBTRACTIVE_KEY;
                default:
                    return MERGE_KEY;
            }
        }
    }

    static class MountPointParser
    {
        /// <summary>
        /// The prefix is cut off by length without checking that it is present. The rest must split
        /// on '#' into exactly two parts, so a repository spec containing '#' is rejected with
        /// NotSupportedException.
        /// </summary>
        internal static MountPoint Parse(string line)
        {
            line = line.Substring(MOUNT_POINT_PREFIX.Length);

            string[] tokens = line.Split(SEPARATOR);

            if (tokens.Length != 2)
                throw new NotSupportedException(string.Format(
                    "Wrong mount format for {0}", line));

            return new MountPoint(
                MountPointIdParser.Parse(tokens[0]),
                GetRepSpec(tokens[1]));
        }

        internal static string GetString(MountPoint mount)
        {
            // Inverse of Parse: the id is written through MountPointIdParser, and the repository
            // spec through its ToString text.
            return string.Format("{0}{1}#{2}",
                MOUNT_POINT_PREFIX,
                MountPointIdParser.GetString(mount.Id),
                mount.RepSpec);
        }

        static RepositorySpec GetRepSpec(string repSpec)
        {
            SpecGenerator specGen = new SpecGenerator();
            return specGen.GenRepositorySpec(false, repSpec);
        }

        internal const string MOUNT_POINT_PREFIX = "mount:";

        const char SEPARATOR = '#';
        const char REP_SEPARATOR = '@';
    }
}
