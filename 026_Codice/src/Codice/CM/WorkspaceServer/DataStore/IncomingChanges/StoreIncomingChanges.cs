/*
 * Stores the file conflicts of an in-progress incoming-changes operation as indented JSON in one
 * per-workspace file, and treats that same file's existence as the in-progress marker. Progress
 * creates and deletes the marker. FileConflicts turns FileConflictsPerMount into plain records
 * keyed by mount id string and revision ids, then saves them. Load rebuilds those records by
 * fetching the revision infos again and removes conflicts whose items are no longer loaded.
 * Because the marker and the data share one path, emptying the conflicts deletes the file and so
 * also ends the in-progress state.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Merge;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.Difference;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.LogWrapper;

using Newtonsoft.Json;

namespace Codice.CM.WorkspaceServer.DataStore.IncomingChanges
{
    public static class StoreIncomingChanges
    {
        /// <summary>
        /// This is the suffix passed to the workspace config path helper; Progress and
        /// FileConflicts both read and write the single resulting file.
        /// </summary>
        const string PROGRESS_FILENAME_SUFFIX = "plastic.incomingchangesprogress";

        public static class Progress
        {
            /// <summary>
            /// Creates an empty marker only when no file exists, so calling it while conflicts are
            /// already stored keeps their JSON intact; an empty file later reads back as zero
            /// conflicts.
            /// </summary>
            public static void Start(WorkspaceInfo wkInfo)
            {
                string sFilePath = GetFilePath(wkInfo);

                if (File.Exists(sFilePath))
                    return;

                File.WriteAllText(sFilePath, string.Empty);
            }

            /// <summary>
            /// Deletes the shared file only when it holds no conflicts, such as an empty marker
            /// written by Start. A missing file reads as an empty list, and File.Delete does
            /// nothing for a path that does not exist.
            /// </summary>
            public static void CleanIfNoPendingFileConflicts(WorkspaceInfo wkInfo)
            {
                string sFilePath = GetFilePath(wkInfo);
                List<FileConflicts.SerializableFileConflictsPerMount> lSerializedFileConflicts =
                    FileConflicts.ReadFromFile(sFilePath);

                if (lSerializedFileConflicts != null && lSerializedFileConflicts.Count > 0)
                    return;

                File.Delete(sFilePath);
            }

            /// <summary>
            /// Deletes the file whether or not it holds conflicts, discarding any stored conflicts
            /// along with the marker.
            /// </summary>
            public static void CleanAll(WorkspaceInfo wkInfo)
            {
                string sFilePath = GetFilePath(wkInfo);
                if (!File.Exists(sFilePath))
                    return;

                File.Delete(sFilePath);
            }

            /// <summary>
            /// Returns true while the file exists, even when it is empty and HasConflicts is false.
            /// </summary>
            public static bool IsInProgress(WorkspaceInfo wkInfo)
            {
                return File.Exists(GetFilePath(wkInfo));
            }
        }

        public static class FileConflicts
        {
            /// <summary>
            /// A flat record of one conflict: the destination side's path, item and parent item,
            /// plus the base, source and destination revision ids, which are enough to fetch the
            /// full revision infos again on load.
            /// </summary>
            public class SerializableFileConflict
            {
                public string Path;
                public long ItemId;
                public long ParentItemId;
                public long BaseRevId;
                public long SourceRevId;
                public long DestinationRevId;
            }

            /// <summary>
            /// Holds one mount's conflicts with their changeset context. MountId is the string form
            /// from MountPointIdParser, so it can round-trip through JSON and be matched as text in
            /// RemoveFileConflictFromFile.
            /// </summary>
            public class SerializableFileConflictsPerMount
            {
                public string MountId;
                public long[] AncestorCsetIds;
                public long SourceCsetId;
                public long DestinationCsetId;

                public List<SerializableFileConflict> FileConflicts;
            }

            /// <summary>
            /// Returns revision infos keyed by revision id; any id it cannot resolve is simply
            /// absent, and FromSerialization treats that as a reason to discard the conflict.
            /// </summary>
            public interface IRetrieveRevisionInfos
            {
                Dictionary<long, RevisionInfo> Get(
                    WorkspaceInfo wkInfo, MountPointId mountId, List<long> revisionIds);
            }

            public class RetrieveRevisionInfos : IRetrieveRevisionInfos
            {
                /// <summary>
                /// Resolves the mount to its repository and asks that repository's server for every
                /// requested revision in one call. An unknown mount yields an empty dictionary, so
                /// every conflict of that mount is discarded on load. Null entries in the reply are
                /// skipped, and an id requested twice ends up as a single key.
                /// </summary>
                Dictionary<long, RevisionInfo> IRetrieveRevisionInfos.Get(
                    WorkspaceInfo wkInfo, MountPointId mountId, List<long> revisionIds)
                {
                    IWorkspaceTreeHandler wkTreeHandler =
                        CmConnection.Get().GetWorkspaceTreeHandler();

                    MountPointWithPath mountPoint = wkTreeHandler.GetMountPointFromId(wkInfo, mountId, false);
                    if (mountPoint == null)
                        return new Dictionary<long, RevisionInfo>();

                    RepositoryInfo repInfo =
                        RepositorySpecResolverProvider.Get().GetRepInfo(mountPoint.RepSpec);

                    IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

                    RevisionInfoArray revisions = itemHandler.GetRevisionsInfo(
                        repInfo.Id, revisionIds);

                    Dictionary<long, RevisionInfo> result = new Dictionary<long, RevisionInfo>();
                    foreach (RevisionInfo rev in revisions.Data)
                    {
                        if (rev == null)
                            continue;

                        result[rev.Id] = rev;
                    }

                    return result;
                }
            }

            public static class Convert
            {
                /// <summary>
                /// Keeps only ids, the destination path and the parent item from each FileConflict.
                /// The full revision infos are dropped and must be fetched again by
                /// FromSerialization. Mount order and conflict order are preserved.
                /// </summary>
                public static List<SerializableFileConflictsPerMount> ToSerialize(
                    List<FileConflictsPerMount> allConflicts)
                {
                    List<SerializableFileConflictsPerMount> result =
                        new List<SerializableFileConflictsPerMount>();

                    foreach (FileConflictsPerMount fileConflicts in allConflicts)
                    {
                        SerializableFileConflictsPerMount serializedConflictsForMount =
                            new SerializableFileConflictsPerMount();

                        serializedConflictsForMount.MountId =
                            MountPointIdParser.GetString(fileConflicts.MountId);

                        serializedConflictsForMount.AncestorCsetIds =
                            fileConflicts.AncestorCsetIds;

                        serializedConflictsForMount.SourceCsetId = fileConflicts.SourceCsetId;
                        serializedConflictsForMount.DestinationCsetId = fileConflicts.DestinationCsetId;

                        serializedConflictsForMount.FileConflicts =
                            new List<SerializableFileConflict>();
                        result.Add(serializedConflictsForMount);

                        foreach (FileConflict conflict in fileConflicts.FileConflicts)
                        {
                            SerializableFileConflict serializedConflict = new SerializableFileConflict();
                            serializedConflict.Path = conflict.Dst.Path;
                            serializedConflict.ItemId = conflict.Dst.RevInfo.ItemId;
                            serializedConflict.ParentItemId = conflict.Dst.ParentItemId;

                            serializedConflict.BaseRevId = conflict.Base.Id;
                            serializedConflict.SourceRevId = conflict.Src.RevInfo.Id;
                            serializedConflict.DestinationRevId = conflict.Dst.RevInfo.Id;

                            serializedConflictsForMount.FileConflicts.Add(serializedConflict);
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Rebuilds the conflicts mount by mount, fetching all the revision infos a mount
                /// needs in one batch. A null input yields an empty list. A conflict with any of
                /// its three revisions missing is skipped with a warning. The mount entry is added
                /// before its conflicts, so a mount whose conflicts were all skipped still appears,
                /// with an empty list.
                /// </summary>
                public static List<FileConflictsPerMount> FromSerialization(
                    WorkspaceInfo wkInfo,
                    List<SerializableFileConflictsPerMount> allConflicts,
                    IRetrieveRevisionInfos retrieveRevInfos)
                {
                    List<FileConflictsPerMount> result = new List<FileConflictsPerMount>();

                    if (allConflicts == null)
                        return result;

                    foreach (SerializableFileConflictsPerMount fileConflicts in allConflicts)
                    {
                        FileConflictsPerMount fileConflictsForMount = new FileConflictsPerMount();
                        fileConflictsForMount.MountId =
                            MountPointIdParser.Parse(fileConflicts.MountId);
                        fileConflictsForMount.AncestorCsetIds = fileConflicts.AncestorCsetIds;

                        fileConflictsForMount.SourceCsetId = fileConflicts.SourceCsetId;
                        fileConflictsForMount.DestinationCsetId = fileConflicts.DestinationCsetId;

                        fileConflictsForMount.FileConflicts = new List<FileConflict>();
                        result.Add(fileConflictsForMount);

                        Dictionary<long, RevisionInfo> cachedRevInfos = ResolveRevisionIds(
                            wkInfo,
                            fileConflictsForMount.MountId,
                            fileConflicts.FileConflicts,
                            retrieveRevInfos);

                        foreach (SerializableFileConflict conflict in fileConflicts.FileConflicts)
                        {
                            RevisionInfo baseRev = GetRevisionInfoFromCache(
                                conflict.BaseRevId, cachedRevInfos, conflict.Path, "base");

                            RevisionInfo srcRev = GetRevisionInfoFromCache(
                                conflict.SourceRevId, cachedRevInfos, conflict.Path, "src");

                            RevisionInfo dstRev = GetRevisionInfoFromCache(
                                conflict.DestinationRevId, cachedRevInfos, conflict.Path, "dst");

                            if (baseRev == null || srcRev == null || dstRev == null)
                                continue;

                            // The first DiffChanged carries the source revision and the second
                            // carries the destination revision. Both get the base revision and the
                            // stored destination path and parent item, because only the
                            // destination's path and parent were saved.
                            DiffChanged baseDiff = new DiffChanged(
                                srcRev, -1, conflict.Path, conflict.ParentItemId,
                                DiffNodeStatus.DerivedNotExists, baseRev, -1);

                            DiffChanged dstDiff = new DiffChanged(
                                dstRev, -1, conflict.Path, conflict.ParentItemId,
                                DiffNodeStatus.DerivedNotExists, baseRev, -1);

                            fileConflictsForMount.FileConflicts.Add(
                                new FileConflict(baseDiff, dstDiff));
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Collects three ids per conflict (base, source and destination) for one batched
                /// lookup. Shared ids are sent more than once; for example, two conflicts with the
                /// same base revision give six ids, one of them repeated.
                /// </summary>
                static Dictionary<long, RevisionInfo> ResolveRevisionIds(
                    WorkspaceInfo wkInfo, MountPointId mountId,
                    List<SerializableFileConflict> conflicts,
                    IRetrieveRevisionInfos retrieveRevInfos)
                {
                    List<long> revisionIds = new List<long>();
                    foreach (SerializableFileConflict conflict in conflicts)
                    {
                        revisionIds.Add(conflict.BaseRevId);
                        revisionIds.Add(conflict.SourceRevId);
                        revisionIds.Add(conflict.DestinationRevId);
                    }

                    return retrieveRevInfos.Get(
                        wkInfo, mountId, revisionIds);
                }

                /// <summary>
                /// When the id is absent from the batch result, it logs which side (base, src or
                /// dst) and which path was missing, then returns null.
                /// </summary>
                static RevisionInfo GetRevisionInfoFromCache(
                    long revId, Dictionary<long, RevisionInfo> cache,
                    string path, string revName)
                {
                    RevisionInfo result;
                    if (cache.TryGetValue(revId, out result))
                        return result;

                    mLog.WarnFormat(
                        "The {2} revision revid:{0} was not found. " +
                        "Discarding file conflict for path '{1}'.",
                        revId, path, revName);

                    return null;
                }
            }

            /// <summary>
            /// Reads and rebuilds the stored conflicts, then removes those whose items are not
            /// loaded. The file is rewritten only when filtering removed something: if nothing is
            /// left, CleanAll deletes it and the in-progress state ends; otherwise only the
            /// surviving conflicts are saved. Conflicts dropped for missing revisions leave the
            /// file unchanged on their own. They disappear from it only when filtering also removed
            /// something, for example a mount whose conflicts were all dropped, which Filter
            /// removes because it is empty.
            /// </summary>
            public static List<FileConflictsPerMount> Load(
                WorkspaceInfo wkInfo,
                IRetrieveRevisionInfos retrieveRevInfos,
                IWorkspaceTreeHandler wkTreeHandler)
            {
                List<FileConflictsPerMount> allConflicts =
                    FileConflicts.Convert.FromSerialization(
                        wkInfo,
                        ReadFromFile(GetFilePath(wkInfo)),
                        retrieveRevInfos);

                if (!NotLoadedFileConflicts.Filter(
                        wkInfo, allConflicts, wkTreeHandler))
                    return allConflicts;

                if (allConflicts.Count == 0)
                {
                    Progress.CleanAll(wkInfo);
                    return allConflicts;
                }

                Save(wkInfo, allConflicts);

                return allConflicts;
            }

            /// <summary>
            /// An empty list returns without touching the file, so unlike SaveToFile this never
            /// deletes the stored conflicts or the marker; Load calls Progress.CleanAll for that
            /// case instead.
            /// </summary>
            public static void Save(
                WorkspaceInfo wkInfo,
                List<FileConflictsPerMount> fileConflicts)
            {
                if (fileConflicts.Count == 0)
                    return;

                List<SerializableFileConflictsPerMount> serializedConflicts =
                    FileConflicts.Convert.ToSerialize(fileConflicts);

                SaveToFile(serializedConflicts, GetFilePath(wkInfo));
            }

            public static void RemoveFileConflict(
                WorkspaceInfo wkInfo, MountPointId mountId, long itemId)
            {
                RemoveFileConflictFromFile(mountId, itemId, GetFilePath(wkInfo));
            }

            /// <summary>
            /// Scans mounts from the end for the matching mount id string and removes the last
            /// conflict there with that item id. A mount left empty is removed and the scan
            /// continues. A mount that still has conflicts stops the scan, whether or not the item
            /// was found in it. The list is then written back, and SaveToFile deletes the file when
            /// no mounts remain, which ends the in-progress state.
            /// </summary>
            public static void RemoveFileConflictFromFile(
                MountPointId mountId, long itemId, string filePath)
            {
                string sMountId = MountPointIdParser.GetString(mountId);

                List<SerializableFileConflictsPerMount> lFileConflicts = ReadFromFile(filePath);

                // ReadFromFile returns null only when the JSON is the literal null; a missing or
                // empty file arrives here as an empty list.
                if (lFileConflicts == null)
                    return;

                for (int i = lFileConflicts.Count - 1; i >= 0; i--)
                {
                    SerializableFileConflictsPerMount serializableMount = lFileConflicts[i];
                    if (sMountId != serializableMount.MountId)
                        continue;

                    List<SerializableFileConflict> lserializableConflicts = serializableMount.FileConflicts;

                    for (int j = lserializableConflicts.Count - 1; j >= 0; j--)
                    {
                        if (itemId != lserializableConflicts[j].ItemId)
                            continue;

                        lserializableConflicts.RemoveAt(j);
                        break;
                    }

                    if (lserializableConflicts.Count != 0)
                        break;

                    lFileConflicts.RemoveAt(i);
                }

                SaveToFile(lFileConflicts, filePath);
            }

            /// <summary>
            /// A missing file and an empty one, such as the marker written by Progress.Start, both
            /// read as an empty list rather than null. Otherwise the text is parsed as JSON, and
            /// parse errors propagate to the caller.
            /// </summary>
            public static List<SerializableFileConflictsPerMount> ReadFromFile(string filePath)
            {
                if (!File.Exists(filePath))
                    return new List<SerializableFileConflictsPerMount>();

                string json = File.ReadAllText(filePath);

                if (string.IsNullOrEmpty(json))
                    return new List<SerializableFileConflictsPerMount>();

                return JsonConvert.DeserializeObject<List<SerializableFileConflictsPerMount>>(json);
            }

            public static void SaveToFile(List<SerializableFileConflictsPerMount> data, string filePath)
            {
                // Null or empty data deletes the file instead of writing an empty JSON array, so
                // the marker disappears with the last conflict.
                if (data == null || data.Count == 0)
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);

                    return;
                }

                string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                File.WriteAllText(filePath, json);
            }

            /// <summary>
            /// Unlike Progress.IsInProgress, this treats an empty marker file as having no
            /// conflicts.
            /// </summary>
            public static bool HasConflicts(WorkspaceInfo wkInfo)
            {
                List<SerializableFileConflictsPerMount> lFileConflicts =
                    ReadFromFile(GetFilePath(wkInfo));

                return lFileConflicts != null && lFileConflicts.Count > 0;
            }
        }

        /// <summary>
        /// This one path is shared by Progress and FileConflicts; WorkspaceConfigFile decides its
        /// location from the workspace and the suffix.
        /// </summary>
        static string GetFilePath(WorkspaceInfo wkInfo)
        {
            return WorkspaceConfigFile.InitPlasticWkConfigFile(
                wkInfo, PROGRESS_FILENAME_SUFFIX);
        }

        static readonly ILog mLog = LogManager.GetLogger("IncomingChanges");
    }
}
