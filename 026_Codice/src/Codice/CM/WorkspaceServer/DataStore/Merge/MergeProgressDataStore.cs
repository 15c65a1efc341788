/*
 * Keeps per-mount merge progress in a single workspace config file, and every operation reads the
 * whole file into a list, changes that list in memory and rewrites the file whole. Each record
 * starts with a "Target: " line holding the mount and its single pending merge link. That line is
 * followed by directory conflict, difference and file conflict lines for the same record. Reading
 * assigns each line to the most recent target line, and saving writes records in list order. The
 * clean operations delete the file once no record remains, and reading treats a missing file as an
 * empty list.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Merge;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    static class MergeProgressDataStore
    {
        /// <summary>
        /// Returns the first record whose mount equals the given one, or null when the file is
        /// missing or holds no such record.
        /// </summary>
        internal static MergeProgressInfo ReadMergeProgress(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            List<MergeProgressInfo> allProgress =
                ReadAllMergeProgress(wkInfo);

            return GetMergeProgress(allProgress, mount);
        }

        /// <summary>
        /// Replaces the stored record for progress.Mount, or appends it when there is none, then
        /// rewrites the file. If an existing record has a different merge link, the assertion in
        /// CheckSameMergeLink fires before anything is saved.
        /// </summary>
        internal static void SaveMergeProgress(
            WorkspaceInfo wkInfo,
            MergeProgressInfo progress)
        {
            List<MergeProgressInfo> allProgress =
                ReadAllMergeProgress(wkInfo);

            UpdateMergeProgress(allProgress, progress);

            Save(wkInfo, allProgress);
        }

        /// <summary>
        /// Removes every record for the mount; if none remain, the file is deleted instead of being
        /// rewritten empty.
        /// </summary>
        internal static void CleanMount(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            List<MergeProgressInfo> allProgress =
                ReadAllMergeProgress(wkInfo);

            CleanMountMergeProgress(allProgress, mount);

            if (allProgress.Count == 0)
            {
                CleanAll(wkInfo);
                return;
            }

            Save(wkInfo, allProgress);
        }

        /// <summary>
        /// merges maps mount ids to merge links; a record is dropped only when both its mount id
        /// and its link appear in this map.
        /// </summary>
        internal static void CleanMerges(
            WorkspaceInfo wkInfo,
            Dictionary<MountPointId, List<PendingMergeLink>> merges)
        {
            // With nothing to remove, the file is neither read nor rewritten.
            if (merges.Count == 0)
                return;

            List<MergeProgressInfo> allProgress =
                ReadAllMergeProgress(wkInfo);

            CleanMergeProgress(allProgress, merges);

            if (allProgress.Count == 0)
            {
                CleanAll(wkInfo);
                return;
            }

            Save(wkInfo, allProgress);
        }

        /// <summary>
        /// File.Delete does not throw for a file that does not exist, so calling this with no
        /// progress file present is not an error.
        /// </summary>
        internal static void CleanAll(WorkspaceInfo wkInfo)
        {
            string filePath = WorkspaceConfigFile.InitPlasticWkConfigFile(
                wkInfo, PROGRESS_MERGE_ITEMIDS_FILE_NAME);

            // The elapsed TickCount milliseconds are logged in the finally block, so the timing is
            // logged even when the delete throws.
            int t1 = Environment.TickCount;
            try
            {
                File.Delete(filePath);
            }
            finally
            {
                mLog.DebugFormat("CleanProgressMergesFile {0} ms",
                    Environment.TickCount - t1);
            }
        }

        internal static IDictionary<MountPoint, PendingMergeLink>
            GetInProgressMergeLinks(WorkspaceInfo wkInfo)
        {
            List<MergeProgressInfo> allProgress =
                ReadAllMergeProgress(wkInfo);

            if (allProgress == null)
                return null;

            // A missing or empty file yields an empty dictionary.
            Dictionary<MountPoint, PendingMergeLink> result =
                new Dictionary<MountPoint, PendingMergeLink>();

            foreach (MergeProgressInfo progress in allProgress)
            {
                if (progress.Mount == null ||
                    progress.MergeLink == null)
                    continue;

                // Assigning through the indexer rather than calling Add means a repeated mount
                // overwrites instead of throwing, so the last record for that mount wins.
                result[progress.Mount] = progress.MergeLink;
            }

            return result;
        }

        /// <summary>
        /// Returns the link of the first record for the mount, or null when there is no such
        /// record.
        /// </summary>
        internal static PendingMergeLink GetInProgressMergeLink(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            List<MergeProgressInfo> allProgress =
                ReadAllMergeProgress(wkInfo);

            MergeProgressInfo progress = 
                GetMergeProgress(allProgress, mount);

            if (progress == null)
                return null;

            return progress.MergeLink;
        }

        /// <summary>
        /// The writer opens with append false, so records dropped from the list also disappear from
        /// disk.
        /// </summary>
        static void Save(
            WorkspaceInfo wkInfo,
            List<MergeProgressInfo> allProgress)
        {
            string filePath = WorkspaceConfigFile.InitPlasticWkConfigFile(
                wkInfo, PROGRESS_MERGE_ITEMIDS_FILE_NAME);

            int t1 = Environment.TickCount;

            StreamWriter sw = new StreamWriter(filePath, false);
            try
            {
                foreach (MergeProgressInfo progress in allProgress)
                {
                    WriteMergeProgressInfo(sw, progress);
                }
            }
            finally
            {
                sw.Close();
                mLog.DebugFormat("SaveMergeProgressItemIdsCheckin {0} ms",
                    Environment.TickCount - t1);
            }
        }

        /// <summary>
        /// The target line must come first because Read attaches every following line to the last
        /// target line it saw. Prefixes let Read tell the line kinds apart; for example, a
        /// difference on item 42 is written as "Difference: 42".
        /// </summary>
        static void WriteMergeProgressInfo(
            StreamWriter sw,
            MergeProgressInfo progress)
        {
            sw.WriteLine(GetTargetLine(progress));

            foreach(string dirConflict in progress.DirectoryConflictCodes)
            {
                sw.WriteLine(string.Format("{0}{1}",
                    DIRECTORY_CONFLICT,
                    dirConflict));
            }

            foreach(object diff in progress.DiffItemIds)
            {
                // Item ids are long or Guid values, and their ToString text is what
                // MergeItemIdParser.Parse turns back into the same type.
                sw.WriteLine(string.Format("{0}{1}", DIFFERENCE, diff.ToString()));
            }

            foreach(object conflict in progress.FileConflictItemIds)
            {
                sw.WriteLine(string.Format("{0}{1}", FILE_CONFLICT, conflict.ToString()));
            }
        }

        /// <summary>
        /// Reuses the pending-link text form with a one-element list, which is why
        /// GetMergeProgressInfo accepts a target line only when it parses to exactly one link.
        /// </summary>
        static string GetTargetLine(MergeProgressInfo progress)
        {
            List<PendingMergeLink> pendingLinks =
                new List<PendingMergeLink>(1);

            pendingLinks.Add(progress.MergeLink);

            return MOUNT_POINT +
                PendingMergeLinkParser.GetString(progress.Mount, pendingLinks);
        }

        /// <summary>
        /// A missing file means no progress is stored and yields an empty list.
        /// </summary>
        static List<MergeProgressInfo> ReadAllMergeProgress(WorkspaceInfo wkInfo)
        {
            string progressFile = WorkspaceConfigFile.InitPlasticWkConfigFile(
                wkInfo, PROGRESS_MERGE_ITEMIDS_FILE_NAME);

            if (!File.Exists(progressFile))
            {
                return new List<MergeProgressInfo>();
            }

            int t1 = Environment.TickCount;

            // FileShare.Read lets other readers open the file while this read is in progress.
            FileStream fs = new FileStream(progressFile, FileMode.Open,
                FileAccess.Read, FileShare.Read);

            try
            {
                return Read(fs);
            }
            finally
            {
                fs.Close();
                mLog.DebugFormat("ReadMergeProgressItemIdsCheckin {0} ms",
                    Environment.TickCount - t1);
            }
        }

        /// <summary>
        /// A target line closes the previous record and starts a new one, and other lines go to the
        /// current record by prefix. Lines are ignored when they come before the first target line,
        /// have an unknown prefix, or follow a target line that failed to parse.
        /// </summary>
        static List<MergeProgressInfo> Read(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);

            List<MergeProgressInfo> allProgress =
                new List<MergeProgressInfo>();

            MergeProgressInfo progress = null;
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.StartsWith(MOUNT_POINT))
                {
                    if (progress != null)
                    {
                        allProgress.Add(progress);
                    }

                    // Null when the target line does not hold exactly one link; the lines after it
                    // are then skipped, and the record never enters the list.
                    progress = GetMergeProgressInfo(line);

                    continue;
                }

                if (progress == null)
                    continue;

                if (line.StartsWith(DIFFERENCE))
                {
                    progress.DiffItemIds.Add(ParseDifference(line));
                    continue;
                }

                if (line.StartsWith(FILE_CONFLICT))
                {
                    progress.FileConflictItemIds.Add(ParseFileConflict(line));
                    continue;
                }

                if (line.StartsWith(DIRECTORY_CONFLICT))
                {
                    progress.DirectoryConflictCodes.Add(
                        ParseDirectoryConflict(line));
                    continue;
                }

            }

            // The last record has no following target line to close it, so it is added here.
            if (progress != null)
            {
                allProgress.Add(progress);
            }
            return allProgress;
        }

        /// <summary>
        /// For "Target: mount:ID#SPEC merged from: Merge 5 9", the prefix is cut off, the mount is
        /// parsed from the text before " merged from: ", and one link with base 5 and source 9 is
        /// returned. The mount is written straight into the new record through the out argument.
        /// </summary>
        static MergeProgressInfo GetMergeProgressInfo(string line)
        {
            line = line.Substring(MOUNT_POINT.Length);
            MergeProgressInfo progress = new MergeProgressInfo();

            IList<PendingMergeLink> mergeLinks =
                PendingMergeLinkParser.Parse(line, out progress.Mount);

            // A target line with zero links or with several links is not treated as a record.
            if (mergeLinks == null || mergeLinks.Count != 1)
                return null;

            progress.MergeLink = mergeLinks[0];
            return progress;
        }

        static object ParseDifference(string line)
        {
            string diff = line.Substring(DIFFERENCE.Length);
            return MergeItemIdParser.Parse(diff);
        }

        static object ParseFileConflict(string line)
        {
            string fileConflict = line.Substring(FILE_CONFLICT.Length);
            return MergeItemIdParser.Parse(fileConflict);
        }

        static string ParseDirectoryConflict(string line)
        {
            return line.Substring(DIRECTORY_CONFLICT.Length);
        }

        /// <summary>
        /// Mounts are compared with Equals, and records with a null mount never match.
        /// </summary>
        static MergeProgressInfo GetMergeProgress(
            List<MergeProgressInfo> allProgress, MountPoint mount)
        {
            foreach (MergeProgressInfo progress in allProgress)
            {
                if (progress.Mount == null)
                    continue;

                if (!progress.Mount.Equals(mount))
                    continue;

                return progress;
            }

            return null;
        }

        /// <summary>
        /// Only the first record for the mount is replaced, so it keeps its position in the file.
        /// </summary>
        static void UpdateMergeProgress(
            List<MergeProgressInfo> allProgress,
            MergeProgressInfo progress)
        {
            for(int i = 0; i < allProgress.Count; i++)
            {
                MergeProgressInfo curProgress = allProgress[i];

                if (curProgress.Mount == null)
                    continue;

                if (!curProgress.Mount.Equals(progress.Mount))
                    continue;

                // The assertion runs before the replacement, so a conflicting link leaves the list
                // unchanged.
                CheckSameMergeLink(
                    curProgress.MergeLink, progress.MergeLink);

                allProgress[i] = progress;
                return;
            }

            allProgress.Add(progress);
        }

        static void CheckSameMergeLink(
            PendingMergeLink currentLink,
            PendingMergeLink newLink)
        {
            CmAssert.AssertTrue(
                currentLink.Equals(newLink),
                "Cannot start a new merge with a in-progress one.");
        }

        static void CleanMountMergeProgress(
            List<MergeProgressInfo> allProgress, MountPoint mount)
        {
            // Walking backwards keeps RemoveAt from shifting entries still to be visited, so every
            // matching record is removed, not only the first.
            for (int i = allProgress.Count - 1; i >= 0; i--)
            {
                MergeProgressInfo progress = allProgress[i];

                if (progress.Mount == null)
                    continue;

                if (!progress.Mount.Equals(mount))
                    continue;

                allProgress.RemoveAt(i);
            }
        }

        static void CleanMergeProgress(
            List<MergeProgressInfo> allProgress, 
            Dictionary<MountPointId, List<PendingMergeLink>> merges)
        {
            for (int i = allProgress.Count - 1; i >= 0; i--)
            {
                MergeProgressInfo progress = allProgress[i];

                if (progress.Mount == null)
                    continue;

                List<PendingMergeLink> mountMerges;
                if (!merges.TryGetValue(progress.Mount.Id, out mountMerges))
                    continue;

                // Contains uses PendingMergeLink equality, the same comparison CheckSameMergeLink
                // relies on.
                if (!mountMerges.Contains(progress.MergeLink))
                    continue;

                allProgress.RemoveAt(i);
            }
        }

        /// <summary>
        /// These names and prefixes define the on-disk format. Read silently skips any line whose
        /// prefix no longer matches, so changing one of them makes existing files read as empty or
        /// partial.
        /// </summary>
        const string PROGRESS_MERGE_ITEMIDS_FILE_NAME = "plastic.mergeprogress";

        const string MOUNT_POINT = "Target: ";
        const string DIRECTORY_CONFLICT = "Directory conflict: ";
        const string DIFFERENCE = "Difference: ";
        const string FILE_CONFLICT = "File conflict: ";

        static readonly ILog mLog = LogManager.GetLogger(
            "MergeProgressDataStore");
    }
}
