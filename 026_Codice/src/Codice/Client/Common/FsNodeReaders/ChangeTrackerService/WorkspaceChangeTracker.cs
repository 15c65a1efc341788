/*
 * Keeps an in-memory copy of a workspace's file tree current by reading the NTFS USN change
 * journal of the workspace's drive instead of rescanning. Build walks the whole workspace once,
 * recording each directory's file reference number and its children. It keeps the result only if
 * the journal shows no relevant change during the walk, retrying up to five times. Afterwards,
 * each GetFsNodeReader call, under a lock, reads the entries since the stored journal state and
 * replays moves, deletes and adds against the node cache and the reference-to-path map. It hands
 * each needed move to IWkMovedApplier and only then advances the stored state. A parent reference
 * missing from the map makes GetPath throw.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.ChangeTrackerService;
using static Codice.Client.Common.FsReader;
using Codice.Client.ChangeTrackerService.Win32Api;
using Codice.LogWrapper;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public class WorkspaceChangeTracker
    {
        /// <summary>
        /// Receives each move that IsMovedNeeded keeps, after the cache and the path map already
        /// reflect the whole batch.
        /// </summary>
        public interface IWkMovedApplier
        {
            void HandleMoved(string srcPath, string dstPath);
        }

        static ILog mLog = LogManager.GetLogger("ChangeTrackerService");

        /// <summary>
        /// Guards the journal state, the path map and the cache, which GetFsNodeReader and
        /// GetJournalState share.
        /// </summary>
        readonly object mSyncLock = new object();
        /// <summary>
        /// Holds the drive root rather than the workspace path, because the journal is read per
        /// volume.
        /// </summary>
        readonly string mRootPath;

        /// <summary>
        /// Maps each known directory's NTFS file reference number to its full path. Its keys are
        /// passed to every journal read.
        /// </summary>
        readonly Dictionary<ulong, string> mDirPathsByFileRef
            = new Dictionary<ulong, string>();
        /// <summary>
        /// The journal state returned by the last fully applied read, which is passed to the next
        /// read.
        /// </summary>
        USN_JOURNAL_DATA mJournalState;
        IChangeTrackerFsNodeCache mFsNodesCache;
        /// <summary>
        /// The reference of the workspace configuration directory, handed to every journal read
        /// along with the directory keys.
        /// </summary>
        ulong mWkConfigDirRefNumber;

        /// <summary>
        /// A snapshot returned by GetJournalState. The path map is copied so callers cannot change
        /// the live one.
        /// </summary>
        internal class Info
        {
            internal string RootPath;
            internal Dictionary<ulong, string> WkDirPathsByFileRef;
            internal ulong WkConfigDirRef;
            internal USN_JOURNAL_DATA JournalState;
        }

        /// <summary>
        /// Records one completed move by parent reference and name on both sides, so later entries
        /// can be matched against either location.
        /// </summary>
        private class MovedInfo
        {
            internal readonly string SrcPath;
            internal readonly string DstPath;
            internal readonly ulong SrcParentRef;
            internal readonly string SrcName;
            internal readonly ulong DstParentRef;
            internal readonly string DstName;

            internal readonly bool IsDirectory;
            internal readonly List<UsnEntry> FileRelatedEntries;

            internal MovedInfo(string srcPath, UsnEntry srcEntry, 
                string dstPath, UsnEntry dstEntry)
            {
                SrcPath = srcPath;
                DstPath = dstPath;
                                   
                SrcParentRef = srcEntry.ParentFileReferenceNumber;
                SrcName = srcEntry.Name;
                DstParentRef = dstEntry.ParentFileReferenceNumber;
                DstName = dstEntry.Name;
                IsDirectory = dstEntry.IsFolder;
                // Only file moves collect related entries. For a directory, FileRelatedEntries
                // stays null, and IsMovedNeeded returns true before touching it.
                if (IsDirectory)
                    return;
                FileRelatedEntries = new List<UsnEntry>();
            }
        }

        const int MAX_INITIALIZATION_TRIES = 5;
    
        WorkspaceChangeTracker(string rootPath)
        {
            mRootPath = rootPath;
        }

        internal static WorkspaceChangeTracker Build(
            string wkPath, IFsNodeReader fsReader)
        {
            int initTime = Environment.TickCount;
            string driveRoot;

            try
            {
                driveRoot = Path.GetPathRoot(wkPath);
                // Without an active journal there is no source of changes, so no tracker is built
                // and the caller gets null.
                if (!PlasticChangeTrackerService.IsUsnJournalActive(driveRoot))
                {
                    mLog.InfoFormat("WorkspaceUsnJournal cannot be created for '{0}', because the usn journal is not active in {1}",
                        wkPath, driveRoot);
                    return null;
                }

                WorkspaceChangeTracker result = new WorkspaceChangeTracker(driveRoot);
                // The journal state is captured before the walk, so entries written during the
                // walk show up in the read that follows it.
                result.mJournalState = PlasticChangeTrackerService.GetUsnJournalState(driveRoot);

                Dictionary<string, List<FsNode>> fsNodesByPath
                    = new Dictionary<string, List<FsNode>>(PathHelper.GetPathComparer());
                
                // Each try walks the tree and then reads the journal from the previous state. A
                // non-empty read means something changed during the walk, so both maps are cleared
                // and the walk repeats from the advanced state. For example, if writes keep
                // happening through tries 0 to 4, null is returned after five walks.
                for (int i = 0; i < MAX_INITIALIZATION_TRIES; i++)
                {
                    result.mWkConfigDirRefNumber = GetFileRefNumberFromPath(
                        Path.Combine(wkPath, ClientConfig.Get().GetWkConfigDir()));

                    FillWorkspaceContent(wkPath, fsReader, fsNodesByPath, result.mDirPathsByFileRef);

                    JournalEntryResult entryResult = PlasticChangeTrackerService.GetUsnJournalEntries(
                        driveRoot, result.mJournalState, result.mDirPathsByFileRef.Keys, result.mWkConfigDirRefNumber);
                    result.mJournalState = entryResult.UsnState;

                    // A read with zero entries shows that the walk matches the disk as of the new
                    // journal state, so the collected nodes become the cache.
                    if (entryResult.UsnEntries.Count == 0)
                    {
                        result.mFsNodesCache = new ChangeTrackerFsNodeCache(wkPath, fsReader, fsNodesByPath);
                        mLog.InfoFormat(
                            "WorkspaceUsnJournal is created for {0}. Initialization time: {1}ms (retries: {2}).",
                            wkPath, Environment.TickCount - initTime, i);
                        return result;
                    }

                    fsNodesByPath.Clear();
                    result.mDirPathsByFileRef.Clear();
                }

                mLog.InfoFormat(
                    "WorkspaceUsnJournal cannot be created for '{0}', because it's content is changed continuously. Initialization time: {1}ms (retries: {2})",
                    wkPath, Environment.TickCount - initTime, MAX_INITIALIZATION_TRIES);
                return null;
            }
            catch (Exception ex)
            {
                // Any failure, such as a directory that cannot be opened for its reference number
                // or a duplicate key while filling the maps, is logged and returns null instead of
                // propagating.
                mLog.InfoFormat(
                    "WorkspaceUsnJournal cannot be created for '{0}'. Error:{1}",
                    wkPath, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Brings the cache up to date with all journal entries since the last successful call and
        /// returns it. The same cache object is returned each time.
        /// </summary>
        public IFsNodeReader GetFsNodeReader(IWkMovedApplier wkMovedApplier)
        {
            int initTime = Environment.TickCount;
            JournalEntryResult usnEntrieResult;

            lock (mSyncLock)
            {
                usnEntrieResult = PlasticChangeTrackerService.GetUsnJournalEntries(
                    mRootPath, mJournalState, mDirPathsByFileRef.Keys, mWkConfigDirRefNumber);

                mLog.DebugFormat(
                    "Updated WorkspaceUsnJournal '{0}'. Changes: {1}. Time: {2}ms.",
                    mFsNodesCache.WorkspacePath, usnEntrieResult.UsnEntries.Count, Environment.TickCount - initTime);
            
                if (usnEntrieResult.UsnEntries.Count > 0)
                {
                    // Filtering edits the list in place, so the count in the second log message
                    // can be lower than the count in the first.
                    UsnEntryFilter.FilterIrrelevantEntries(usnEntrieResult.UsnEntries);
                    ApplyChanges(usnEntrieResult.UsnEntries, wkMovedApplier,
                        mFsNodesCache, mDirPathsByFileRef);
                }

                // update state only if everything went fine, but avoid update the state even when no relevant entries 
                // happen to make our logic simpler on the caller side: if we get any entry with usnEntrieResult.UsnEntries.Count = 0
                // then we are in fact fully synchronized for all relevant entries
                mJournalState = usnEntrieResult.UsnState;

                mLog.DebugFormat(
                    "Updated WorkspaceUsnJournal '{0}'. Changes: {1}. Time: {2}ms.",
                    mFsNodesCache.WorkspacePath, usnEntrieResult.UsnEntries.Count, Environment.TickCount - initTime);

                return mFsNodesCache;
            }
        }

        internal Info GetJournalState()
        {
            lock (mSyncLock)
            {
                // The map is copied inside the lock, so the snapshot matches the journal state
                // taken with it.
                return new Info()
                {
                    RootPath = mRootPath,
                    WkDirPathsByFileRef = new Dictionary<ulong, string>(mDirPathsByFileRef),
                    WkConfigDirRef = mWkConfigDirRefNumber,
                    JournalState = mJournalState
                };
            }
        }

        /// <summary>
        /// Replays the entries in journal order in a single pass, then settles the pending work.
        /// Move sources never paired with a destination are deleted, each marked directory is
        /// rescanned once through the cache, and finally the needed moves go to the applier.
        /// Rescans run after every path-map update, so GetPath resolves the final paths.
        /// </summary>
        public static void ApplyChanges(
            List<UsnEntry> usnEntries,
            IWkMovedApplier wkMovedApplier,
            IChangeTrackerFsNodeCache fsNodesCache, 
            Dictionary<ulong, string> dirPathsByFileRef)
        {
            int initTime = Environment.TickCount;

            // Holds move sources waiting for their destination entry, keyed by file reference.
            // ApplyMoved removes each one it pairs.
            Dictionary<ulong, UsnEntry> movedSrcByRef = new Dictionary<ulong, UsnEntry>();
            // Works as a set of directory references to rescan. When a parent is already in it,
            // single-node cache edits for its children are skipped, because the rescan rebuilds
            // that listing.
            Dictionary<ulong, object> directoriesToUpdate = new Dictionary<ulong, object>();
            List<MovedInfo> moved = new List<MovedInfo>();

            foreach (UsnEntry usnEntry in usnEntries)
            {
                UsnEntry entry = usnEntry;

                if (ReasonChecker.IsMovedSrc(entry.Reason))
                {
                    UpdateMovedRelatedEntry(entry, moved);
                    // A later source entry for the same file replaces the earlier one.
                    movedSrcByRef[entry.FileReferenceNumber] = entry;
                    continue;
                }

                if (ReasonChecker.IsMovedDst(entry.Reason))
                {
                    UpdateMovedRelatedEntry(entry, moved);
                    ApplyMoved(entry, movedSrcByRef, fsNodesCache, dirPathsByFileRef,
                        directoriesToUpdate, moved);
                    continue;
                }

                if (ReasonChecker.IsDeleted(entry.Reason))
                {
                    UpdateMovedRelatedEntry(entry, moved);
                    ApplyDeleted(entry, fsNodesCache,
                        dirPathsByFileRef, directoriesToUpdate);
                    continue;
                }

                if (ReasonChecker.IsAdded(entry.Reason))
                    ApplyAdded(entry, dirPathsByFileRef);

                // Additions and any other kind of change only mark the parent for a rescan. The
                // cached node itself is not edited here.
                directoriesToUpdate[entry.ParentFileReferenceNumber] = null;
            }

            // A source that found no destination entry in this batch is removed from the cache
            // like a deletion.
            foreach (UsnEntry entry in movedSrcByRef.Values)
            {
                ApplyDeleted(entry, fsNodesCache,
                    dirPathsByFileRef, directoriesToUpdate);
            }

            foreach (ulong dirRef in directoriesToUpdate.Keys)
                UpdateDirContent(dirRef, dirPathsByFileRef, fsNodesCache);

            // Moves are reported last, once the cache and the path map reflect the whole batch.
            foreach (MovedInfo mv in moved)
            {
                if (!IsMovedNeeded(mv))
                    continue;
                
                wkMovedApplier.HandleMoved(mv.SrcPath, mv.DstPath);
            }

            mLog.DebugFormat(
                "Apply USN journal changes for '{0}'. Changes: {1}. Time: {2}ms.",
                fsNodesCache.WorkspacePath,
                usnEntries.Count, Environment.TickCount - initTime);
        }

        /// <summary>
        /// Attaches a non-folder entry to every recorded file move whose source or destination
        /// location it matches. This runs before the current entry's own move is recorded, so a
        /// move never collects its own entries.
        /// </summary>
        static void UpdateMovedRelatedEntry(UsnEntry entry, List<MovedInfo> moved)
        {
            if (entry.IsFolder)
                return;

            foreach (MovedInfo mv in moved)
            {
                if (mv.IsDirectory)
                    continue;

                if (IsMovedSrcPath(entry, mv))
                {
                    mv.FileRelatedEntries.Add(entry);
                    continue;
                }

                if (IsMovedDstPath(entry, mv))
                {
                    mv.FileRelatedEntries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Decides whether a file move should reach the applier by scanning the entries that later
        /// touched its old or new location. It returns false only when the destination was later
        /// deleted and something was renamed onto the source name. For example, after a.txt →
        /// b.txt, deleting b.txt and then renaming tmp.txt to a.txt sets both flags and suppresses
        /// the move.
        /// </summary>
        static bool IsMovedNeeded(MovedInfo mv)
        {
            if (mv.IsDirectory)
                return true;

            // this is weird. It happens when a button's UI with the label changing is renamed
            // the move is reported differently
            if (mv.FileRelatedEntries.Count == 0)
                return true;

            bool hasMovedFileBeenDeleted = false;
            bool hasMovedFileBeenRecreated = false;

            for (int i = 0; i < mv.FileRelatedEntries.Count; i++)
            {
                UsnEntry fileEntry = mv.FileRelatedEntries[i];

                // this is a little convoluted, but handles the case of:
                // destinationFile.txt => sourceFile.txt
                // sourceFile.txt => destinationFile.txt
                // under a folder that is just moved as well to force
                // the cache update
                
                if (ReasonChecker.IsMovedSrc(fileEntry.Reason))
                {
                    // When the moved file is itself renamed away from its destination, the move is
                    // reported at once.
                    if (IsMovedDstPath(fileEntry, mv))
                        return true;

                    if(!IsMovedSrcPath(fileEntry, mv))
                        hasMovedFileBeenRecreated = false;

                    continue;
                }

                if (ReasonChecker.IsDeleted(fileEntry.Reason))
                {
                    if (!IsMovedDstPath(fileEntry, mv)) 
                        continue;

                    hasMovedFileBeenDeleted = true;
                    continue;
                }

                if (!ReasonChecker.IsMovedDst(fileEntry.Reason))
                    continue;

                // Something moved back onto the destination cancels an earlier deletion there.
                if (IsMovedDstPath(fileEntry, mv))
                {
                    hasMovedFileBeenDeleted = false;
                    continue;
                }

                // A rename that lands on the old source name counts as the source being recreated.
                if (IsMovedSrcPath(fileEntry, mv))
                    hasMovedFileBeenRecreated = true;
            }

            // was recreated + has been deleted
            if (hasMovedFileBeenRecreated && hasMovedFileBeenDeleted)
                return false;

            return true;
        }

        /// <summary>
        /// Matches by parent reference and by an exact, case-sensitive name comparison.
        /// </summary>
        static bool IsMovedDstPath(UsnEntry entry, MovedInfo mv)
        {
            return entry.ParentFileReferenceNumber == mv.DstParentRef &&
                entry.Name == mv.DstName;
        }

        static bool IsMovedSrcPath(UsnEntry entry, MovedInfo mv)
        {
            return entry.ParentFileReferenceNumber == mv.SrcParentRef &&
                entry.Name == mv.SrcName;
        }

        /// <summary>
        /// Pairs a destination entry with its pending source by file reference. A destination with
        /// no source in this batch is handled as an addition, and its parent is marked for a
        /// rescan.
        /// </summary>
        static void ApplyMoved(
            UsnEntry dstEntry, Dictionary<ulong, UsnEntry> mvSrcEntriesById,
            IChangeTrackerFsNodeCache fsNodesCache, Dictionary<ulong, string> dirPathsByFileRef,
            Dictionary<ulong, object> dirsToUpdate, List<MovedInfo> moved)
        {
            UsnEntry mvSrcEntry;
            if (!mvSrcEntriesById.TryGetValue(dstEntry.FileReferenceNumber, out mvSrcEntry))
            {
                ApplyAdded(dstEntry, dirPathsByFileRef);
                dirsToUpdate[dstEntry.ParentFileReferenceNumber] = null;
                return;
            }

            // Removing the source here keeps it out of the later deletion pass.
            mvSrcEntriesById.Remove(dstEntry.FileReferenceNumber);

            // Both paths are resolved before UpdateDirContentRefs changes the map, so srcPath
            // still names the old location.
            string srcDirPath = GetPath(mvSrcEntry.ParentFileReferenceNumber, dirPathsByFileRef);
            string dstDirPath = GetPath(dstEntry.ParentFileReferenceNumber, dirPathsByFileRef);

            string srcPath = Path.Combine(srcDirPath, mvSrcEntry.Name);
            string dstPath = Path.Combine(dstDirPath, dstEntry.Name);
            if (dstEntry.IsFolder)
            {
                // For a folder, the cached nodes and every descendant path-map entry are rewritten
                // from the old prefix to the new one.
                fsNodesCache.MovedFsNodesInsideDir(srcPath, dstPath);
                UpdateDirContentRefs(dstEntry.FileReferenceNumber, srcPath, dstPath, dirPathsByFileRef);
            }

            moved.Add(new MovedInfo(srcPath, mvSrcEntry, dstPath, dstEntry));

            // If the old parent is due for a rescan, the new parent is marked as well and the
            // single-node move is skipped, because the two rescans rebuild both listings.
            if (dirsToUpdate.ContainsKey(mvSrcEntry.ParentFileReferenceNumber))
            {
                dirsToUpdate[dstEntry.ParentFileReferenceNumber] = null;
                return;
            }

            fsNodesCache.MoveFsNode(srcDirPath, mvSrcEntry.Name, dstDirPath, dstEntry.Name);
        }

        /// <summary>
        /// Removes the node from its parent's cached listing unless that parent is due for a
        /// rescan. For a folder, it also drops the cached contents, its own pending rescan, and
        /// every map entry at or below it, so later lookups of those references throw.
        /// </summary>
        static void ApplyDeleted(UsnEntry entry,
            IChangeTrackerFsNodeCache fsNodesCache,
            Dictionary<ulong, string> dirPathsByFileRef,
            Dictionary<ulong, object> dirsToUpdate)
        {
            string fsNodeParentPath = GetPath(entry.ParentFileReferenceNumber, dirPathsByFileRef);

            if (!dirsToUpdate.ContainsKey(entry.ParentFileReferenceNumber))
                fsNodesCache.DeleteFsNode(fsNodeParentPath, entry.Name);

            if (!entry.IsFolder)
                return;

            string dirPath = Path.Combine(fsNodeParentPath, entry.Name);

            fsNodesCache.DeleteFsNodesInsideDir(dirPath);
            dirsToUpdate.Remove(entry.FileReferenceNumber);
            RemoveDirContentRefs(entry.FileReferenceNumber, dirPath, dirPathsByFileRef);
        }

        /// <summary>
        /// Only folders need a map entry. Files are picked up when their parent is rescanned.
        /// </summary>
        static void ApplyAdded(UsnEntry entry, Dictionary<ulong, string> dirPathsByFileRef)
        {
            if (!entry.IsFolder)
                return;

            string dirPath = Path.Combine(
                GetPath(entry.ParentFileReferenceNumber, dirPathsByFileRef),
                entry.Name);

            dirPathsByFileRef[entry.FileReferenceNumber] = dirPath;
        }

        /// <summary>
        /// Rewrites the moved folder and all its descendants in the map. For example, moving
        /// C:\wk\a to C:\wk\b turns C:\wk\a\x into C:\wk\b + \x. The trailing separator in the
        /// prefix keeps C:\wk\ab from matching.
        /// </summary>
        static void UpdateDirContentRefs(
            ulong dirFileRef, string srcPath, string dstPath,
            Dictionary<ulong, string> dirPathsByFileRef)
        {
            dirPathsByFileRef[dirFileRef] = dstPath;
            string prefix = srcPath + Path.DirectorySeparatorChar;
            StringComparison comparison = PathHelper.GetPathComparison();
            // Keys are gathered before the map is changed, so the dictionary is not modified while
            // it is being enumerated.
            List<ulong> dirRefs = new List<ulong>();
            foreach (KeyValuePair<ulong, string> kvp in dirPathsByFileRef)
            {
                if (!kvp.Value.StartsWith(prefix)) continue;
                dirRefs.Add(kvp.Key);
            }

            foreach (ulong dirRef in dirRefs)
            {
                dirPathsByFileRef[dirRef] = dstPath + dirPathsByFileRef[dirRef].Substring(srcPath.Length);
            }
        }

        /// <summary>
        /// Drops the deleted folder and every descendant directory from the map, matching by path
        /// prefix with a trailing separator.
        /// </summary>
        static void RemoveDirContentRefs(
           ulong dirFileRef, string path, Dictionary<ulong, string> dirPathsByFileRef)
        {
            dirPathsByFileRef.Remove(dirFileRef);
            path = path + Path.DirectorySeparatorChar;
            StringComparison comparison = PathHelper.GetPathComparison();
            List<ulong> dirRefs = new List<ulong>();
            foreach (KeyValuePair<ulong, string> kvp in dirPathsByFileRef)
            {
                if (!kvp.Value.StartsWith(path)) continue;
                dirRefs.Add(kvp.Key);
            }

            foreach (ulong dirRef in dirRefs)
                dirPathsByFileRef.Remove(dirRef);
        }

        static void UpdateDirContent(
            ulong dirFileRef,
            Dictionary<ulong, string> dirPathsByFileRef,
            IChangeTrackerFsNodeCache fsNodesCache)
        {
            fsNodesCache.UpdateDirContent(GetPath(dirFileRef, dirPathsByFileRef));
        }

        /// <summary>
        /// Walks the workspace breadth-first, recording every directory's reference number and its
        /// list of children. A null list is stored as is and not descended into. Dictionary.Add
        /// throws on a duplicate key, which Build's catch turns into null.
        /// </summary>
        static void FillWorkspaceContent(
            string wkPath, IFsNodeReader fsReader,
            Dictionary<string, List<FsNode>> fsNodesCache, Dictionary<ulong, string> dirPathsByFileRefs)
        {
            Queue<string> enqueuedDirs = new Queue<string>();

            enqueuedDirs.Enqueue(wkPath);

            while(enqueuedDirs.Count > 0)
            {
                string dir = enqueuedDirs.Dequeue();

                dirPathsByFileRefs.Add(GetFileRefNumberFromPath(dir), dir);

                List<FsNode> fsNodes = fsReader.GetDirectoryChildren(dir);

                fsNodesCache.Add(dir, fsNodes);

                if (fsNodes == null)
                    continue;

                foreach(FsNode child in fsNodes)
                {
                    if (!child.IsDir)
                        continue;

                    enqueuedDirs.Enqueue(Path.Combine(dir, child.Name));
                }
            }
        }

        /// <summary>
        /// Throws when the directory is unknown. From GetFsNodeReader, this aborts ApplyChanges
        /// before the journal state is advanced.
        /// </summary>
        static string GetPath(ulong fileRef, Dictionary<ulong, string> dirPathsByFileRef)
        {
            string path;
            if(dirPathsByFileRef.TryGetValue(fileRef, out path))
                return path;

            throw new Exception(string.Format(
                "Workspace journal cannot be updated. Directory {0} cannot be found.", fileRef));
        }

        /// <summary>
        /// Opens the path with backup semantics, which lets CreateFile open directories, and joins
        /// the two 32-bit index halves into the 64-bit reference. For example, high 0x1 and low 0x2
        /// give 0x100000002.
        /// </summary>
        static ulong GetFileRefNumberFromPath(string path)
        {
            Win32USN.BY_HANDLE_FILE_INFORMATION fileInfo;

            using(SafeFileHandle fileHandle = Codice.Client.ChangeTrackerService.Win32USN.CreateFile(path,
                Codice.Client.ChangeTrackerService.Win32USN.EFileAccess.GenericRead,
                Codice.Client.ChangeTrackerService.Win32USN.EFileShare.ReadWrite, IntPtr.Zero,
                Codice.Client.ChangeTrackerService.Win32USN.ECreationDisposition.OpenExisting,
                Codice.Client.ChangeTrackerService.Win32USN.EFileAttributes.BackupSemantics, IntPtr.Zero))
            {
                if(!Win32USN.GetFileInformationByHandle(fileHandle, out fileInfo))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return (ulong) fileInfo.FileIndexHigh << 32 | fileInfo.FileIndexLow;
        }
    }
}
