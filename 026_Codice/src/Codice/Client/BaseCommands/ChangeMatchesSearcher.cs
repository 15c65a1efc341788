/*
 * Search scans the whole workspace for private and locally deleted items under the tree's reader
 * lock. ObtainMatches then pairs the item at the change path with changes of the opposite kind
 * through the matchers. NeedPrivates keeps the scan from collecting privates that matching cannot
 * use, and AddNew merges the matchers' results without repeats. Time spent scanning and matching
 * is added to the caller's status times.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Finds the possible local moves of one item: for a locally deleted item, the private items
    /// it may have moved to; for a private item, the deleted items it may come from. Candidates
    /// are those a matcher accepts (same content, same binary name, or same empty directory
    /// name).
    /// </summary>
    public class ChangeMatchesSearcher
    {
        /// <summary>
        /// A deleted item may have moved to any private item, so all are candidates; a private
        /// item is matched alone, so only it and the private folders above it are needed.
        /// </summary>
        public class NeedPrivates : DiskChangesSearcher.NeedPrivates
        {
            /// <summary>
            /// Whether the change is on disk is read once here; IsNeeded then uses that value for
            /// every path of the scan.
            /// </summary>
            public NeedPrivates(string changePath)
                : base(ChangeTypes.Private)
            {
                mChangePath = changePath;
                mbChangeOnDisk = BaseServices.IsOnDisk(changePath);
            }

            public override bool IsNeeded(string path)
            {
                // A change not on disk needs every private; otherwise only paths for which
                // PathHelper.IsContainedOn(mChangePath, path) holds are gathered.
                return !mbChangeOnDisk || PathHelper.IsContainedOn(mChangePath, path);
            }

            readonly string mChangePath;
            readonly bool mbChangeOnDisk;
        }

        public ChangeMatchesSearcher(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            string changePath,
            MovedMatchingOptions matchingOptions,
            IWorkspaceTreeHandler treeHandler,
            ICloakedFilter cloakedFilter,
            IIgnoredFilter ignoredFilter,
            IHiddenChangesFilter hiddenChangedFilter,
            IChangesContentDownloader downloader,
            FsReader.IFsNodeReader fsReader)
        {
            mWkInfo = wkInfo;
            mChangePath = changePath;
            mMatchingOptions = matchingOptions;
            mTreeHandler = treeHandler;
            mCloakedFilter = cloakedFilter;
            mIgnoredFilter = ignoredFilter;
            mHiddenChangedFilter = hiddenChangedFilter;
            mDownloader = downloader;
            mFsReader = new FsReader(fsReader);
            mFileTypeChecker = new FileTypeChecker(globalConfig, wkInfo, true);
        }

        public List<ChangeInfo> Search(ref WorkspaceStatusTimes statusTimes)
        {
            int startTime = System.Environment.TickCount;

            List<ChangeInfo> changes = new List<ChangeInfo>();

            // The lock is taken before the try and released in finally, so it is freed even if the
            // scan throws. Matching below runs after it is released.
            mTreeHandler.AcquireReaderLock(mWkInfo);

            try
            {
                // The whole client path is scanned to infinite depth for only private and locally
                // deleted changes, the two kinds a local move pairs.
                DiskChangesSearcher.ProcessChanges(
                    mWkInfo.ClientPath,
                    mFsReader.GetFsNodeFromPath(mWkInfo.ClientPath),
                    mTreeHandler.UnsafeGetInternalWorkspaceTreeNode(mWkInfo, mWkInfo.ClientPath),
                    SearchChanges.GetTreeChangedNode(mWkInfo, mWkInfo.ClientPath, mTreeHandler),
                    changes,
                    SearchChanges.RecursionDepth.Infinity,
                    mWkInfo,
                    WorkspaceStatusOptions.CalculateLocalMoves,
                    mIgnoredFilter,
                    mCloakedFilter,
                    ChangeTypes.Private | ChangeTypes.LocallyDeleted,
                    mHiddenChangedFilter,
                    mTreeHandler,
                    mFsReader,
                    mFileTypeChecker,
                    new NeedPrivates(mChangePath),
                    null);
            }
            finally
            {
                mTreeHandler.ReleaseReaderLock(mWkInfo);
            }

            // TickCount is in milliseconds. The differences are added, not assigned, so through
            // the ref parameter a caller can sum times over several searches.
            statusTimes.GettingChanges += System.Environment.TickCount - startTime;

            startTime = System.Environment.TickCount;
            // Whether the change path is a directory on disk at this moment decides which matchers
            // run.
            List<ChangeInfo> result = ObtainMatches(
                changes, mChangePath, System.IO.Directory.Exists(mChangePath),
                mMatchingOptions, mDownloader);
            statusTimes.MatchingMoved += System.Environment.TickCount - startTime;

            return result;
        }

        /// <summary>
        /// The moves the change at changePath may take part in, as moved changes from the
        /// deleted item to the private one. Nothing when the change is neither.
        /// </summary>
        public static List<ChangeInfo> ObtainMatches(
            IList<ChangeInfo> changes,
            string changePath,
            bool bIsDirectory,
            MovedMatchingOptions matchingOptions,
            IChangesContentDownloader downloader)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            ChangeInfo change = FindChange(changes, changePath);
            if (change == null)
                return result;

            // Both file matchers run, and their results merge through AddNew.
            ChangesMatcher[] matchers = bIsDirectory ?
                new ChangesMatcher[] { new EmptyDirectoryChangesMatcher() } :
                new ChangesMatcher[] { new FileChangesExactMatcher(), new BinaryFileChangesNameMatcher() };

            // A locally deleted change is handled first, so it never reaches the private case
            // below. The whole change list is offered to each matcher as candidates.
            if (ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.LocallyDeleted))
            {
                foreach (ChangesMatcher matcher in matchers)
                    AddNew(result, matcher.GetMatchCandidates(change, changes));

                return result;
            }

            if (!ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.Private))
                return result;

            // For a private change, each locally deleted item is matched against a one-item list
            // holding only this change, so every pair found ends at it. Example: with deleted
            // a.txt and b.txt and private c.txt, both deleted items are tried against c.txt alone.
            List<ChangeInfo> candidate = new List<ChangeInfo> { change };

            foreach (ChangeInfo removed in changes)
            {
                if (!ChangeTypesOperator.AreAllSet(removed.ChangeTypes, ChangeTypes.LocallyDeleted))
                    continue;

                foreach (ChangesMatcher matcher in matchers)
                    AddNew(result, matcher.GetMatchCandidates(removed, candidate));
            }

            return result;
        }

        static ChangeInfo FindChange(IList<ChangeInfo> changes, string path)
        {
            // The first change whose path PathHelper.IsSamePath finds equal to path wins.
            foreach (ChangeInfo change in changes)
            {
                if (PathHelper.IsSamePath(change.Path, path))
                    return change;
            }

            return null;
        }

        /// <summary>
        /// Two matches are the same move when both Path and OldPath are equal strings, a stricter
        /// test than FindChange's IsSamePath. Result order follows first appearance, and the scan
        /// over result makes the cost grow with results times matches.
        /// </summary>
        static void AddNew(List<ChangeInfo> result, IList<ChangeInfo> matches)
        {
            foreach (ChangeInfo match in matches)
            {
                bool bFound = false;
                foreach (ChangeInfo existing in result)
                {
                    if (existing.Path == match.Path && existing.OldPath == match.OldPath)
                        bFound = true;
                }

                if (!bFound)
                    result.Add(match);
            }
        }

        readonly WorkspaceInfo mWkInfo;
        readonly string mChangePath;
        readonly MovedMatchingOptions mMatchingOptions;
        readonly IWorkspaceTreeHandler mTreeHandler;
        readonly ICloakedFilter mCloakedFilter;
        readonly IIgnoredFilter mIgnoredFilter;
        readonly IHiddenChangesFilter mHiddenChangedFilter;
        readonly IChangesContentDownloader mDownloader;
        readonly FsReader mFsReader;
        readonly FileTypeChecker mFileTypeChecker;
    }
}
