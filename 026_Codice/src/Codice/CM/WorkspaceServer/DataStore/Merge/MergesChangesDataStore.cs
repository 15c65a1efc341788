/*
 * Persists, per workspace, the item changes each pending merge produced, keyed by mount and merge,
 * in a line-based text file named plastic.mergeschanges. The updating operations read the whole
 * file into a list of MergeChangesInfo, edit that list in memory and rewrite the file, deleting it
 * once no entries remain. Each line holds the merge link, then the mount id between " (mount:" and
 * "): ", then comma-separated changes shaped as type-letters:item:revision. AddChanges folds
 * incoming changes into the existing entry for the same mount and merge, combining type flags
 * instead of duplicating items. The timed operations log elapsed milliseconds from a finally
 * block, so the log is written on early return or failure too.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public static class MergesChangesDataStore
    {
        public static void AddChanges(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            PendingMergeLink merge,
            IList<MergeChange> mergeChanges)
        {
            // Null or empty input returns before the file is touched, so no empty entry is ever
            // created.
            if (mergeChanges == null || mergeChanges.Count == 0)
                return;

            // A missing file yields an empty list, so the first call creates the file when it
            // writes.
            IList<MergeChangesInfo> mergesChangesInfo = ReadMergeChangesInfoList(wkInfo);

            // Finds or appends the entry for this mount and merge; the appended entry lives in the
            // list that is written back below.
            MergeChangesInfo currentMergeChangesInfo = GetMergeChangesInfo(
                mergesChangesInfo, mountId, merge);

            UpdateMergeChanges(currentMergeChangesInfo, mergeChanges);

            WriteMergeChangesInfoList(wkInfo, mergesChangesInfo);
        }

        /// <summary>
        /// Drops every entry recorded for mountId; when none remain the file is deleted rather than
        /// left empty.
        /// </summary>
        public static void CleanMount(
            WorkspaceInfo wkInfo,
            MountPointId mountId)
        {
            string mergesChangesFile = GetMergesChangesFile(wkInfo);

            // The start time is taken before the try so the finally can log a duration on every
            // exit path, including the early return when the file is missing.
            int time = System.Environment.TickCount;

            try
            {
                if (!File.Exists(mergesChangesFile))
                    return;

                IList<MergeChangesInfo> mergesChanges = ReadMergesChanges(mergesChangesFile);

                RemoveMountMerges(mergesChanges, mountId);

                if (mergesChanges.Count == 0)
                {
                    File.Delete(mergesChangesFile);
                    return;
                }

                WriteMergesChanges(mergesChangesFile, mergesChanges);
            }
            finally
            {
                mLog.DebugFormat("Clean merges changes for mount {0} {1} ms",
                    MountPointIdParser.GetString(mountId), System.Environment.TickCount - time);
            }
        }

        /// <summary>
        /// Removes the whole file, discarding changes for all mounts and merges at once.
        /// </summary>
        public static void CleanAll(WorkspaceInfo wkInfo)
        {
            string mergesChangesFile = GetMergesChangesFile(wkInfo);

            int time = System.Environment.TickCount;

            try
            {
                if (!File.Exists(mergesChangesFile))
                    return;

                File.Delete(mergesChangesFile);
            }
            finally
            {
                mLog.DebugFormat("Clean merges changes {0} ms",
                    System.Environment.TickCount - time);
            }
        }

        public static List<MergeChangesInfo> ReadMergeChangesInfoList(WorkspaceInfo wkInfo)
        {
            string mergesChangesFile = GetMergesChangesFile(wkInfo);

            // The existence check runs before the timer starts, so a missing file returns a new
            // empty list without logging.
            if (!File.Exists(mergesChangesFile))
                return new List<MergeChangesInfo>();

            int time = System.Environment.TickCount;

            try
            {
                return ReadMergesChanges(mergesChangesFile);
            }
            finally
            {
                mLog.DebugFormat("Read merges changes file {0} ms",
                    System.Environment.TickCount - time);
            }
        }

        /// <summary>
        /// Overwrites the file with the given list; a null list leaves an empty file, because the
        /// file is truncated and the writer then returns without writing.
        /// </summary>
        public static void WriteMergeChangesInfoList(
            WorkspaceInfo wkInfo, IList<MergeChangesInfo> mergesChanges)
        {
            string mergesChangesFile = GetMergesChangesFile(wkInfo);

            int time = System.Environment.TickCount;

            try
            {
                WriteMergesChanges(mergesChangesFile, mergesChanges);
            }
            finally
            {
                mLog.DebugFormat("Save merges changes {0} ms",
                    System.Environment.TickCount - time);
            }
        }

        /// <summary>
        /// Every read, write and delete in this class goes through the path resolved here.
        /// </summary>
        public static string GetMergesChangesFile(WorkspaceInfo wkInfo)
        {
            string mergesChangesFile = WorkspaceConfigFile.InitPlasticWkConfigFile(
                wkInfo, "plastic.mergeschanges");

            return mergesChangesFile;
        }

        /// <summary>
        /// Removes only entries whose mount is a key in merges and whose merge link is in that
        /// mount's list; all other entries survive. An empty dictionary returns before the file is
        /// opened.
        /// </summary>
        internal static void CleanMerges(
            WorkspaceInfo wkInfo,
            Dictionary<MountPointId, List<PendingMergeLink>> merges)
        {
            if (merges.Count == 0)
                return;

            string mergesChangesFile = GetMergesChangesFile(wkInfo);

            int time = System.Environment.TickCount;

            try
            {
                if (!File.Exists(mergesChangesFile))
                    return;

                IList<MergeChangesInfo> mergesChanges = ReadMergesChanges(mergesChangesFile);

                RemoveMerges(mergesChanges, merges);

                if (mergesChanges.Count == 0)
                {
                    File.Delete(mergesChangesFile);
                    return;
                }

                WriteMergesChanges(mergesChangesFile, mergesChanges);
            }
            finally
            {
                mLog.DebugFormat("Clean merge changes {0} ms",
                    System.Environment.TickCount - time);
            }
        }

        static List<MergeChangesInfo> ReadMergesChanges(string mergesChangesFile)
        {
            // Opened read-only with FileShare.Read so other readers can open it at the same time;
            // the finally closes it even if parsing throws.
            FileStream file = new FileStream(
                mergesChangesFile,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);

            try
            {
                return ReadMergesChanges(file);
            }
            finally
            {
                file.Close();
            }
        }

        static void WriteMergesChanges(
            string mergesChangesFile, IList<MergeChangesInfo> mergesChanges)
        {
            // Passing false for append truncates the file, so the written content replaces all
            // earlier content.
            StreamWriter sw = new StreamWriter(mergesChangesFile, false);

            try
            {
                WriteMergesChanges(sw, mergesChanges);
            }
            finally
            {
                sw.Close();
            }
        }

        static void WriteMergesChanges(
            StreamWriter sw, IList<MergeChangesInfo> mergesChanges)
        {
            if (mergesChanges == null)
                return;

            foreach (MergeChangesInfo mergeChanges in mergesChanges)
            {
                WriteMergeChanges(sw, mergeChanges);
            }
        }

        /// <summary>
        /// One entry becomes one line in the order merge link, mount block, changes; ParseLine
        /// depends on exactly this order.
        /// </summary>
        static void WriteMergeChanges(
            StreamWriter sw, MergeChangesInfo mergeChanges)
        {
            WritePendingMergeLink(sw, mergeChanges.Merge);
            WriteMountPoint(sw, mergeChanges.MountId);
            WriteChanges(sw, mergeChanges);
        }

        static void WriteMountPoint(
            StreamWriter sw, MountPointId mounId)
        {
            sw.Write(START_MOUNT_KEY);
            sw.Write(MountPointIdParser.GetString(mounId));
            sw.Write(END_MOUNT_KEY);
        }

        /// <summary>
        /// Writes the merge type and " from ", then the base changeset followed by " to " only when
        /// BaseChangesetId is not -1, then the source changeset. With base 10 and source 25 the
        /// text is &lt;type&gt; from 10 to 25; with base -1 it is &lt;type&gt; from 25.
        /// </summary>
        static void WritePendingMergeLink(
            StreamWriter sw, PendingMergeLink mergeLink)
        {
            sw.Write(MergeTypeParser.Compose(mergeLink.MergeType));
            sw.Write(FROM_KEY);

            if (mergeLink.BaseChangesetId != -1)
            {
                sw.Write(mergeLink.BaseChangesetId);
                sw.Write(TO_KEY);
            }

            sw.Write(mergeLink.SourceChangesetId);
        }

        static void WriteChanges(
            StreamWriter sw, MergeChangesInfo mergeChanges)
        {
            // The separator goes before every change but the first, so the list has no leading or
            // trailing comma.
            bool bIsFirst = true;

            foreach (MergeChange mergeChange in mergeChanges.MergeChanges.Values)
            {
                if (!bIsFirst)
                    sw.Write(CHANGES_SEP_KEY);

                // Each change is written as type-letters:item:revision; the item text must be
                // readable back by MergeItemIdParser.Parse.
                sw.Write(GetMergeChangePrefix(mergeChange.Type));
                sw.Write(CHANGE_FIELD_SEP_KEY);
                sw.Write(mergeChange.Item);
                sw.Write(CHANGE_FIELD_SEP_KEY);
                sw.Write(mergeChange.SourceRevisionId);
                bIsFirst = false;
            }

            // The line ends even when there are no changes, leaving text that ends in "): ", which
            // FillChanges reads as an empty change set.
            sw.WriteLine();
        }

        static List<MergeChangesInfo> ReadMergesChanges(FileStream file)
        {
            StreamReader sr = new StreamReader(file);
            List<MergeChangesInfo> readMergeChanges = new List<MergeChangesInfo>();

            string line;

            while ((line = sr.ReadLine()) != null)
            {
                // Blank lines are skipped; any other malformed line makes ParseLine throw, which
                // aborts the whole read.
                if (line == string.Empty)
                    continue;

                readMergeChanges.Add(ParseLine(line));
            }

            return readMergeChanges;
        }

        /// <summary>
        /// Splits at the first " (mount:" and the next "): " after it: text before is the merge
        /// link, text between is the mount id, text after is the change list. A line without "
        /// (mount:" gives index -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        static MergeChangesInfo ParseLine(string line)
        {
            MergeChangesInfo mergeChangesInfo = new MergeChangesInfo();

            int iCurrentChar = line.IndexOf(START_MOUNT_KEY);

            FillPendingMergeLink(mergeChangesInfo, line.Substring(0, iCurrentChar));

            iCurrentChar += START_MOUNT_KEY.Length;

            int iEndChangesInfo = line.IndexOf(END_MOUNT_KEY, iCurrentChar);

            FillMountPoint(mergeChangesInfo, line.Substring(
                iCurrentChar, iEndChangesInfo - iCurrentChar));

            iEndChangesInfo += END_MOUNT_KEY.Length;

            FillChanges(mergeChangesInfo, line.Substring(iEndChangesInfo));

            return mergeChangesInfo;
        }

        static void FillMountPoint(
            MergeChangesInfo mergeChanges, string line)
        {
            mergeChanges.MountId = MountPointIdParser.Parse(
                line);
        }

        /// <summary>
        /// Reverses WritePendingMergeLink: the type is the text before " from "; if " to " follows,
        /// the number between is the base and the number after is the source, otherwise base stays
        /// -1. &lt;type&gt; from 10 to 25 yields base 10 and source 25, while &lt;type&gt; from 25
        /// yields base -1 and source 25. Int64.Parse throws on non-numeric text.
        /// </summary>
        static void FillPendingMergeLink(
            MergeChangesInfo mergeChanges, string line)
        {
            int iCurrentChar = line.IndexOf(FROM_KEY);

            MergeType mergeType = MergeTypeParser.Parse(
                line.Substring(0, iCurrentChar));

            iCurrentChar += FROM_KEY.Length;

            long baseChanges = -1;

            int iEndBaseChanges = line.IndexOf(TO_KEY, iCurrentChar);

            if (iEndBaseChanges > -1)
            {
                string baseChangesStr = line.Substring(
                    iCurrentChar,
                    iEndBaseChanges - iCurrentChar);

                baseChanges = Int64.Parse(baseChangesStr);

                iCurrentChar = iEndBaseChanges + TO_KEY.Length;
            }

            string sourceChangesetId = line.Substring(iCurrentChar);

            long changesetId = Int64.Parse(sourceChangesetId);

            iCurrentChar += sourceChangesetId.Length;

            mergeChanges.Merge = new PendingMergeLink(
                baseChanges, changesetId, mergeType);
        }

        static void FillChanges(MergeChangesInfo mergeInfo, string line)
        {
            // RemoveEmptyEntries turns an empty change list into zero entries instead of one empty
            // token.
            string[] changesByType = line.Split(new string[] { CHANGES_SEP_KEY }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string changeInfo in changesByType)
            {
                // The tokens are type letters, item id and source revision id, in the order
                // WriteChanges writes them.
                string[] changeTokens = changeInfo.Split(CHANGE_FIELD_SEP_KEY);

                object item = MergeItemIdParser.Parse(changeTokens[1]);
                long revisionId = Convert.ToInt64(changeTokens[2]);
                // Dictionary.Add throws ArgumentException if the same item appears twice in one
                // line.
                mergeInfo.MergeChanges.Add(item,
                    new MergeChange(
                         item, revisionId,
                         GetMergeChangeType(changeTokens[0])));
            }
        }

        static void RemoveMountMerges(IList<MergeChangesInfo> mergesChanges, MountPointId mountId)
        {
            // Iterating backwards keeps RemoveAt from shifting entries that have not been visited
            // yet.
            for (int i = mergesChanges.Count - 1; i >= 0; i--)
            {
                if (!mergesChanges[i].MountId.Equals(mountId))
                    continue;

                mergesChanges.RemoveAt(i);
            }
        }

        /// <summary>
        /// An entry is removed only when its mount is a key in merges and its merge link is found
        /// in that key's list by Contains, which uses Equals.
        /// </summary>
        static void RemoveMerges(IList<MergeChangesInfo> mergeChanges, Dictionary<MountPointId, List<PendingMergeLink>> merges)
        {
            for (int i = mergeChanges.Count - 1; i >= 0; i--)
            {
                List<PendingMergeLink> links;

                if (!merges.TryGetValue(mergeChanges[i].MountId, out links))
                    continue;

                if (!links.Contains(mergeChanges[i].Merge))
                    continue;

                mergeChanges.RemoveAt(i);
            }
        }

        /// <summary>
        /// A linear search for the entry with equal mount and merge; when none matches, a new empty
        /// entry is appended to the caller's list so the later write saves it.
        /// </summary>
        static MergeChangesInfo GetMergeChangesInfo(
            IList<MergeChangesInfo> mergesChanges, MountPointId mountId, PendingMergeLink merge)
        {
            foreach(MergeChangesInfo mergeChangesInfo in mergesChanges)
            {
                if (!mountId.Equals(mergeChangesInfo.MountId))
                    continue;

                if (merge.Equals(mergeChangesInfo.Merge))
                    return mergeChangesInfo;
            }

            MergeChangesInfo newMergeChangesInfo = new MergeChangesInfo();
            newMergeChangesInfo.MountId = mountId;
            newMergeChangesInfo.Merge = merge;

            mergesChanges.Add(newMergeChangesInfo);

            return newMergeChangesInfo;
        }

        /// <summary>
        /// Items not yet stored are added as given; an item already stored is combined through
        /// UpdateChange, so each item appears at most once per entry.
        /// </summary>
        static void UpdateMergeChanges(
            MergeChangesInfo mergeChangesInfo, IList<MergeChange> mergeChanges)
        {
            foreach (MergeChange mergeChange in mergeChanges)
            {
                MergeChange storedChange;

                if (mergeChangesInfo.MergeChanges.TryGetValue(mergeChange.Item,
                    out storedChange))
                {
                    UpdateChange(storedChange, mergeChange, mergeChangesInfo.MergeChanges);
                    continue;
                }

                mergeChangesInfo.MergeChanges.Add(mergeChange.Item, mergeChange);
            }
        }

        /// <summary>
        /// Combines an incoming change with the stored change for the same item. An incoming
        /// deletion replaces the stored change unless ContainsAny reports that the stored type
        /// already holds it, and an incoming non-deletion replaces a stored deletion. Otherwise an
        /// incoming copy or replace takes the stored object's place with its Type rewritten,
        /// keeping the stored type when that was a copy and otherwise using the union of both. The
        /// remaining cases OR the incoming flags into the stored change's Type.
        /// </summary>
        static void UpdateChange(
            MergeChange storedChange,
            MergeChange change,
            IDictionary<object, MergeChange> mergeChanges)
        {
            if (MergeChangeTypesOperator.ContainsAny(change.Type, MergeChangeType.Deleted))
            {
                if (MergeChangeTypesOperator.ContainsAny(storedChange.Type, change.Type))
                    return;

                mergeChanges[change.Item] = change;
                return;
            }

            if (MergeChangeTypesOperator.ContainsAny(storedChange.Type, MergeChangeType.Deleted))
            {
                mergeChanges[change.Item] = change;
                return;
            }

            if (MergeChangeTypesOperator.ContainsAny(change.Type,
                MergeChangeType.Copied | MergeChangeType.Replaced))
            {
                // This mutates the caller's MergeChange object, which then becomes the stored
                // instance.
                change.Type = MergeChangeTypesOperator
                    .ContainsAny(storedChange.Type, MergeChangeType.Copied) ?
                        storedChange.Type :
                        change.Type | storedChange.Type;

                mergeChanges[change.Item] = change;
            }

            if (MergeChangeTypesOperator.ContainsAny(storedChange.Type, change.Type))
                return;

            storedChange.Type = storedChange.Type | change.Type;
        }

        /// <summary>
        /// ORs together the flag for every letter, so CI gives Copied | Merged and an empty string
        /// gives None.
        /// </summary>
        static MergeChangeType GetMergeChangeType(string types)
        {
            MergeChangeType result = MergeChangeType.None;

            foreach (char type in types)
            {
                result |= GetMergeChangeType(type);
            }

            return result;
        }

        /// <summary>
        /// Any letter outside the six prefixes throws NotSupportedException, which fails the read
        /// of the whole file.
        /// </summary>
        static MergeChangeType GetMergeChangeType(char type)
        {
            switch (type)
            {
                case COPIED_CHANGE_PREFIX: return MergeChangeType.Copied;
                case REPLACED_CHANGE_PREFIX: return MergeChangeType.Replaced;
                case MERGED_CHANGE_PREFIX: return MergeChangeType.Merged;
                case MOVED_CHANGE_PREFIX: return MergeChangeType.Moved;
                case DELETED_CHANGE_PREFIX: return MergeChangeType.Deleted;
                case ADDED_CHANGE_PREFIX: return MergeChangeType.Added;
                default:
                    throw new NotSupportedException(
                        string.Format(
                            "The merges changes info is corrupted. " +
                            "Not supported change: {0}.", type));
            }
        }

        /// <summary>
        /// Emits one letter per set flag in the fixed order C, R, I, M, D, A, so Copied | Merged
        /// becomes CI, which GetMergeChangeType reads back to the same flags. A type with none of
        /// these flags gives an empty string.
        /// </summary>
        static string GetMergeChangePrefix(MergeChangeType mergeChangesTypes)
        {
            string types = string.Empty;

            if (IsChangeTypeSet(mergeChangesTypes, MergeChangeType.Copied))
                types += COPIED_CHANGE_PREFIX;

            if (IsChangeTypeSet(mergeChangesTypes, MergeChangeType.Replaced))
                types += REPLACED_CHANGE_PREFIX;

            if (IsChangeTypeSet(mergeChangesTypes, MergeChangeType.Merged))
                types += MERGED_CHANGE_PREFIX;

            if (IsChangeTypeSet(mergeChangesTypes, MergeChangeType.Moved))
                types += MOVED_CHANGE_PREFIX;

            if (IsChangeTypeSet(mergeChangesTypes, MergeChangeType.Deleted))
                types += DELETED_CHANGE_PREFIX;

            if (IsChangeTypeSet(mergeChangesTypes, MergeChangeType.Added))
                types += ADDED_CHANGE_PREFIX;

            return types;
        }

        /// <summary>
        /// True only when every bit of change is also set in changes.
        /// </summary>
        static bool IsChangeTypeSet(
            MergeChangeType changes, MergeChangeType change)
        {
            return (changes & change) == change;
        }

        /// <summary>
        /// These markers are shared by the writer and the parser, so changing any of them leaves
        /// existing files unparseable.
        /// </summary>
        const string FROM_KEY = " from ";
        const string TO_KEY = " to ";
        const string START_MOUNT_KEY = " (mount:";
        const string END_MOUNT_KEY = "): ";
        const string CHANGES_SEP_KEY = ", ";
        const char CHANGE_FIELD_SEP_KEY = ':';
        const char COPIED_CHANGE_PREFIX = 'C';
        const char REPLACED_CHANGE_PREFIX = 'R';
        const char MERGED_CHANGE_PREFIX = 'I';
        const char MOVED_CHANGE_PREFIX = 'M';
        const char DELETED_CHANGE_PREFIX = 'D';
        const char ADDED_CHANGE_PREFIX = 'A';

        static readonly ILog mLog = LogManager.GetLogger(
            "MergesChangesDataStore");
    }
}
