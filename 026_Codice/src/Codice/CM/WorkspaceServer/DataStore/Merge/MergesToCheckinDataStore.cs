/*
 * Keeps the plastic.merges workspace file in step with MergesToCheckinData: each change reads the
 * whole file, edits it in memory, then rewrites it or deletes it when no mount remains.
 * PendingMergeLinkParser parses and composes the lines, one line per mount with its links, and
 * lines without its merged-from key are ignored. Read and Save work on a stream supplied by the
 * caller and leave it open, while the private helpers own the file stream and log elapsed
 * milliseconds.
 */
using System;
using System.IO;

using System.Collections.Generic;
using Codice.Client.Commands;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands.Mount;

using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public static class MergesToCheckinDataStore
    {
        public static void AddMerge(
            WorkspaceInfo wkInfo, MountPoint mount, PendingMergeLink merge)
        {
            MergesToCheckinData data = ReadMergesToCheckin(wkInfo);

            data.AddMerge(mount, merge);

            SaveMergesToCheckin(wkInfo, data);
        }

        /// <summary>
        /// Removes the mount's key entirely, so when it was the last mount the file is deleted.
        /// </summary>
        public static void CleanMount(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            MergesToCheckinData data = ReadMergesToCheckin(wkInfo);

            data.RemoveMountMerges(mount);

            if (data.GetMountPoints().Count == 0)
            {
                // no need to leave an empty file
                CleanAll(wkInfo);
                return;
            }

            SaveMergesToCheckin(wkInfo, data);
        }

        /// <summary>
        /// Removing links can leave mounts with empty lists whose keys still count here, so the
        /// file may be rewritten without those lines rather than deleted.
        /// </summary>
        public static void CleanMerges(
            WorkspaceInfo wkInfo,
            Dictionary<MountPointId, List<PendingMergeLink>> mergesToClean)
        {
            if (mergesToClean.Count == 0)
                return;

            MergesToCheckinData data = ReadMergesToCheckin(wkInfo);

            data.RemoveMerges(mergesToClean);

            if (data.GetMountPoints().Count == 0)
            {
                // no need to leave an empty file
                CleanAll(wkInfo);
                return;
            }

            SaveMergesToCheckin(wkInfo, data);
        }

        /// <summary>
        /// File.Delete does nothing when the file is absent, so this can run when no file exists.
        /// </summary>
        public static void CleanAll(WorkspaceInfo wkInfo)
        {
            String strPlasticMerges = WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.merges");

            int iCleanStartTime = System.Environment.TickCount;

            try
            {
                File.Delete(strPlasticMerges);
            }
            finally
            {
                mLog.DebugFormat("CleanMergesToCheckin {0} ms",
                    System.Environment.TickCount - iCleanStartTime);
            }
        }

        public static List<PendingMergeLink> GetMerges(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            MergesToCheckinData data = ReadMergesToCheckin(wkInfo);
            return data.GetMerges(mount);
        }

        public static IDictionary<MountPoint, IList<PendingMergeLink>> GetMerges(
            WorkspaceInfo wkInfo)
        {
            MergesToCheckinData data = ReadMergesToCheckin(wkInfo);
            return data.GetAllMerges();
        }

        /// <summary>
        /// Reads to the end of the stream and leaves it open; the caller closes it.
        /// </summary>
        public static MergesToCheckinData Read(
            Stream st)
        {
            MergesToCheckinData merges = new MergesToCheckinData();
            StreamReader sr = new StreamReader(st);

            string sLine;

            while ((sLine = sr.ReadLine()) != null)
            {
                ReadMerges(merges, sLine);
            }

            return merges;
        }

        /// <summary>
        /// Lines without PendingMergeLinkParser.MERGED_FROM_KEY are skipped; each parsed link goes
        /// through AddMerge, so duplicates within a mount collapse into one.
        /// </summary>
        public static void ReadMerges(
            MergesToCheckinData merges, string line)
        {
            int idxMergedFrom = line.IndexOf(PendingMergeLinkParser.MERGED_FROM_KEY);

            if (idxMergedFrom == -1)
                return;

            MountPoint mount;

            IList<PendingMergeLink> mergesInMount
                = PendingMergeLinkParser.Parse(line, out mount);

            foreach(PendingMergeLink mergeInMount in mergesInMount) {
                merges.AddMerge(mount, mergeInMount);
            }
        }

        /// <summary>
        /// Mounts with null or empty link lists get no line. Flush pushes the buffered text into st
        /// without closing it, leaving the stream to the caller.
        /// </summary>
        public static void Save(
            Stream st, MergesToCheckinData merges)
        {
            StreamWriter sw = new StreamWriter(st);

            foreach(MountPoint mount in merges.GetMountPoints()) {

                IList<PendingMergeLink> pendingMergeLinks = merges.GetMerges(mount);

                if (pendingMergeLinks != null && pendingMergeLinks.Count > 0)
                    sw.WriteLine(PendingMergeLinkParser.GetString(mount, pendingMergeLinks));
            }

            sw.Flush();
        }

        static void SaveMergesToCheckin(
            WorkspaceInfo wkInfo, MergesToCheckinData merges)
        {
            String strPlasticMerges = WorkspaceConfigFile.InitPlasticWkConfigFile(
                 wkInfo,
                 "plastic.merges");


            int iSaveStartTime = System.Environment.TickCount;

            // Passing false for append truncates the file; Save writes through BaseStream and
            // flushes its own writer, and Close then closes the file.
            StreamWriter sw = new StreamWriter(strPlasticMerges, false);

            try
            {
                Save(sw.BaseStream, merges);
            }
            finally
            {
                sw.Close();

                mLog.DebugFormat("SaveMergesToCheckin {0} ms",
                    System.Environment.TickCount - iSaveStartTime);
            }
        }

        static MergesToCheckinData ReadMergesToCheckin(WorkspaceInfo wkInfo)
        {
            string strMerges = WorkspaceConfigFile.InitPlasticWkConfigFile(
                wkInfo,
                "plastic.merges");

            // A missing file reads as empty data, so an add operation creates the file when it
            // saves.
            if (!File.Exists(strMerges))
            {
                return new MergesToCheckinData();
            }

            int beginTimeMerges = System.Environment.TickCount;

            FileStream file = new FileStream(
                strMerges, FileMode.Open, FileAccess.Read, FileShare.Read);

            try
            {
                return Read(file);
            }
            finally
            {
                file.Close();

                mLog.DebugFormat("ReadMergesToCheckin {0} ms",
                    System.Environment.TickCount - beginTimeMerges);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger(
            "WorkspaceDataStore");
    }
}
