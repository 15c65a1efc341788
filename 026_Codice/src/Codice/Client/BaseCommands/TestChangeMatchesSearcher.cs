/*
 * Finds workspace changes and pairs removed items with candidates that may be their moved
 * versions, and builds text describing the pending merges behind a change. The static helpers run
 * a full disk scan limited to private and locally deleted items, then pass the result to the
 * shared match search. The downloader keeps temp copies of deleted text revisions, keyed by
 * revision and repository, so their content can be compared until Clear deletes them. The merges
 * searcher asks a finder for merge links by change category and formats them with localized words.
 * The directory matchers pair a removed empty directory with an empty directory of the same name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class TestChangeMatchesSearcher
    {
        /// <summary>
        /// Runs one infinite-depth scan from the workspace client path, with local move
        /// calculation, keeping only Private and LocallyDeleted change types; the NeedPrivates
        /// object built from changePath goes to the scan. ProcessChanges fills the local list,
        /// which is then returned.
        /// </summary>
        public static List<ChangeInfo> GetChanges(
            FsNode fsRoot,
            WorkspaceTreeNode wkRoot,
            TreeChangedNode chgRoot,
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            string changePath,
            IWorkspaceTreeHandler treeHandler,
            CloakedFilesFilter cloakedFilter,
            IIgnoredFilter ignoredFilter,
            HiddenChangesFilesFilter hiddenChangedFilter,
            FsReader.IFsNodeReader fsReader)
        {
            List<ChangeInfo> changes = new List<ChangeInfo>();

            DiskChangesSearcher.ProcessChanges(
                wkInfo.ClientPath,
                fsRoot,
                wkRoot,
                chgRoot,
                changes,
                SearchChanges.RecursionDepth.Infinity,
                wkInfo,
                WorkspaceStatusOptions.CalculateLocalMoves,
                ignoredFilter,
                cloakedFilter,
                ChangeTypes.Private | ChangeTypes.LocallyDeleted,
                hiddenChangedFilter,
                treeHandler,
                new Common.FsReader(fsReader),
                new FileTypeChecker(globalConfig, wkInfo, false),
                new ChangeMatchesSearcher.NeedPrivates(changePath),
                null);

            return changes;
        }

        /// <summary>
        /// Passes its arguments unchanged to ChangeMatchesSearcher.ObtainMatches and returns its
        /// result.
        /// </summary>
        public static List<ChangeInfo> GetMatches(
            IList<ChangeInfo> changes,
            string changePath,
            bool bIsDirectory,
            MovedMatchingOptions matchingOptions,
            IChangesContentDownloader downloader)
        {
            return ChangeMatchesSearcher.ObtainMatches(
                changes,
                changePath,
                bIsDirectory,
                matchingOptions,
                downloader);
        }
    }

    /// <summary>
    /// Holds one map from revision key to temp file path. DownloadCandidatesForLvl adds to it,
    /// GetContent reads it, and Clear deletes the files and empties it; entries stay until Clear,
    /// so repeated level passes reuse earlier downloads.
    /// </summary>
    internal class ChangesContentDownloader : IChangesContentDownloader
    {
        /// <summary>
        /// Returns an empty string when nothing was downloaded for this change's key, so callers
        /// must read empty as no content available.
        /// </summary>
        public string GetContent(ChangeInfo removed)
        {
            string filePath;
            if (mDownloadedFiles.TryGetValue(GetKey(removed), out filePath))
                return filePath;

            return string.Empty;
        }

        public void Clear()
        {
            // The files are deleted before the map is cleared because the map is the only record
            // of their paths.
            RemovedDownloadedTmps(mDownloadedFiles);
            mDownloadedFiles.Clear();
        }

        public void DownloadCandidatesForLvl(
            IList<ChangeInfo> candidates,
            int lvl)
        {
            // Each eligible candidate is handed to the downloader and recorded in the map inside
            // the loop; DownloadAll is called once after the loop.
            Download.FileDownloader fileDownloader = new Download.FileDownloader();

            // The item handler is cached per server and fetched again only when a candidate's
            // server differs from the previous one; candidates that alternate between servers
            // cause repeated lookups.
            Codice.CM.Interfaces.IItemHandler itemHandler = null;
            string lastServer = null;

            foreach (ChangeInfo candidate in candidates)
            {
                // Only candidates whose change types include LocallyDeleted are downloaded.
                if (!ChangeTypesOperator.AreAllSet(
                        candidate.ChangeTypes,
                        ChangeTypes.LocallyDeleted))
                    continue;

                if (candidate.DataType != EnumRevisionType.enTextFile)
                    continue;

                // Skips changes with no revision info, and checked-out changes with ParentId -1,
                // which have no stored revision to fetch.
                if (candidate.RevInfo == null ||
                    (candidate.RevInfo.CheckedOut
                    && candidate.RevInfo.ParentId == -1))
                    continue;

                // A BestLvlMatch of -1 leaves the candidate eligible at any level; otherwise a
                // candidate is skipped when its best level is below lvl, e.g. BestLvlMatch 2 is
                // skipped at lvl 3 but downloaded at lvl 2.
                if (candidate.BestLvlMatch != -1)
                {
                    if (candidate.BestLvlMatch < lvl)
                        continue;
                }

                string id = GetKey(candidate);

                // A key already in the map is skipped, so one revision is fetched only once,
                // within a call or across calls, until Clear.
                if (mDownloadedFiles.ContainsKey(id))
                    continue;

                string tmpFilePath = BaseServices.GetTmpFilePathWithExtension(".txt");

                if (candidate.RepositorySpec.Server != lastServer)
                {
                    itemHandler = Common.CmConnection.Get().GetItemHandler(
                        candidate.RepositorySpec.Server);

                    lastServer = candidate.RepositorySpec.Server;
                }

                // For a checked-out change the parent revision is fetched, which is the same
                // revision GetKey names through ParentId.
                RevisionInfo revInfo = candidate.RevInfo.CheckedOut ?
                    GetParent(candidate.RevInfo, itemHandler) : candidate.RevInfo;

                // No parent revision means nothing to download; the candidate is left out of the
                // map.
                if (revInfo == null)
                    continue;

                fileDownloader.Download(
                    itemHandler,
                    candidate.RepositorySpec,
                    revInfo,
                    tmpFilePath);

                mDownloadedFiles.Add(id, tmpFilePath);
            }

            fileDownloader.DownloadAll();
        }

        RevisionInfo GetParent(
            RevisionInfo revInfo,
            Codice.CM.Interfaces.IItemHandler itemHandler)
        {
            // ParentId -1 means no parent; returning null makes the caller skip the candidate.
            if (revInfo.ParentId == -1)
                return null;

            return itemHandler.GetRevisionInfo(revInfo.RepId, revInfo.ParentId);
        }

        string GetKey(ChangeInfo change)
        {
            // Builds "id@repspec", using ParentId for checked-out revisions and Id otherwise, e.g.
            // a checked-out change whose parent is 41 gets "41@" followed by its repository spec.
            return string.Format("{0}@{1}",
                change.RevInfo.CheckedOut ?
                    change.RevInfo.ParentId : change.RevInfo.Id,
                change.RepositorySpec.ToString());
        }

        void RemovedDownloadedTmps(Dictionary<string, string> downloadedCandidates)
        {
            foreach (string tmpFilePath in downloadedCandidates.Values)
                BaseServices.DeleteTmpFile(tmpFilePath);
        }

        Dictionary<string, string> mDownloadedFiles = new Dictionary<string, string>();
    }

    /// <summary>
    /// Reports the pending merge links behind a change, as readable lines or as changeset ids,
    /// using the finder given to the constructor.
    /// </summary>
    public class ChangesMergesSearcher
    {
        public ChangesMergesSearcher(Commands.Merge.IChangedItemsMergesFinder finder)
        {
            mFinder = finder;

            string sFrom = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.From);

            string sTo = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.To);

            string sOn = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.On);

            // The formats are built once from localized words; with words "from", "to" and "on", a
            // link with base 12 and source 15 reads "Merge from 12 to 15", because the base
            // changeset is passed before the source.
            mMergeFormat = "{0} " + sFrom + " {1}";
            mMergeWithBaseFormat = "{0} " + sFrom + " {1} " + sTo + " {2}";
            // The rep variants add the xlink parent mount's repository spec, and are used only for
            // xlink merges.
            mMergePlusRepFormat = "{0} " + sFrom + " {1} " + sOn + " rep:{2}";
            mMergeWithBasePlusRepFormat = "{0} " + sFrom + " {1} " + sTo + " {2} " + sOn + " rep:{3}";
        }

        public string[] GetChangeMergesInfo(ChangeInfo change)
        {
            return GetMergesInfo(change, change.ChangeTypes);
        }

        public string[] GetChangeMergesInfoForTypes(ChangeInfo change, ChangeTypes allowedTypes)
        {
            // Only the change types present both in allowedTypes and in the change are considered.
            return GetMergesInfo(
                change, ChangeTypesOperator.GetCommon(allowedTypes, change.ChangeTypes));
        }

        public List<long> GetInvolvedChangesetIds(ChangeInfo change)
        {
            if (change.RevInfo == null)
                return new List<long>();

            // RemoveTypes drops Added from the mask, so the filter keeps only Deleted, CheckedOut,
            // Copied, Replaced and Moved from the change's types; an added-only change yields no
            // ids.
            ChangeTypes filteredTypes = ChangeTypesOperator.GetCommon(
                change.ChangeTypes,
                ChangeTypesOperator.RemoveTypes(
                    ChangeTypes.Added | ChangeTypes.Deleted | ChangeTypes.CheckedOut |
                    ChangeTypes.Copied | ChangeTypes.Replaced | ChangeTypes.Moved,
                    ChangeTypes.Added));

            if (ChangeTypesOperator.IsEmpty(filteredTypes))
                return new List<long>();

            IList<Codice.CM.Common.Merge.PendingMergeLink> involvedMerges = GetMerges(
                change.Mount.Id, change.RevInfo.ItemId, filteredTypes);

            List<long> involvedChangesets = new List<long>();

            // Collects each link's source id and, when present, its base id, then removes
            // duplicates; links (source 10, base 7) and (source 10, base -1) give [10, 7].
            foreach (Codice.CM.Common.Merge.PendingMergeLink involved in involvedMerges)
            {
                involvedChangesets.Add(involved.SourceChangesetId);

                if (involved.BaseChangesetId != -1)
                    involvedChangesets.Add(involved.BaseChangesetId);
            }

            return involvedChangesets.Distinct().ToList();
        }

        string[] GetMergesInfo(
            ChangeInfo change, ChangeTypes types)
        {
            // Restricts to the six types that can carry pending merges; with none left, an empty
            // array is returned without querying the finder.
            types = ChangeTypesOperator.GetCommon(types, ChangeTypes.Added | ChangeTypes.Deleted | ChangeTypes.CheckedOut | ChangeTypes.Copied | ChangeTypes.Replaced | ChangeTypes.Moved);

            if (ChangeTypesOperator.IsEmpty(types))
                return new string[0];

            List<string> mergesInfo = new List<string>();

            // Standard item lines come first, then xlink lines, and the order is kept in the
            // result.
            FillStandardItemMerges(change,
                types, mergesInfo);

            FillXlinkMerges(change,
                types, mergesInfo);

            return mergesInfo.ToArray();
        }

        void FillStandardItemMerges(ChangeInfo change,
            ChangeTypes types, IList<string> mergesInfo)
        {
            if (change.RevInfo == null)
                return;

            // Added is removed for the standard item query, while the xlink query passes types
            // unchanged and can include merges for added items.
            IList<Codice.CM.Common.Merge.PendingMergeLink> itemMerges = GetMerges(change.Mount.Id,
                change.RevInfo.ItemId,
                ChangeTypesOperator.RemoveTypes(types, ChangeTypes.Added));

            foreach (Codice.CM.Common.Merge.PendingMergeLink link in itemMerges)
            {
                // A base id of -1 means the link has no base, so the shorter format is used.
                if (link.BaseChangesetId != -1)
                {
                    mergesInfo.Add(string.Format(mMergeWithBaseFormat,
                        GetMergeTypeStr(link.MergeType),
                        link.BaseChangesetId,
                        link.SourceChangesetId));

                    continue;
                }

                mergesInfo.Add(string.Format(mMergeFormat,
                    GetMergeTypeStr(link.MergeType), link.SourceChangesetId));
            }
        }

        void FillXlinkMerges(ChangeInfo change,
            ChangeTypes types, IList<string> mergesInfo)
        {
            // Only xlinks are queried, keyed by the parent mount and the xlink GUID rather than
            // the item id.
            if (!change.IsXlink)
                return;

            IList<Codice.CM.Common.Merge.PendingMergeLink> xlinkMerges =
                GetMerges(change.XlinkParentMount.Id,
                    change.ClientXLink.GUID, types);

            foreach (Codice.CM.Common.Merge.PendingMergeLink link in xlinkMerges)
            {
                if (link.BaseChangesetId != -1)
                {
                    mergesInfo.Add(string.Format(mMergeWithBasePlusRepFormat,
                        GetMergeTypeStr(link.MergeType),
                        link.BaseChangesetId,
                        link.SourceChangesetId,
                        change.XlinkParentMount.RepSpec));

                    continue;
                }

                mergesInfo.Add(string.Format(mMergePlusRepFormat,
                    GetMergeTypeStr(link.MergeType),
                    link.SourceChangesetId,
                    change.XlinkParentMount.RepSpec));
            }
        }

        /// <summary>
        /// Runs up to four finder queries, for modified, deleted, moved and added categories in
        /// that order; a type set in several categories combines all their results into one list
        /// without duplicates.
        /// </summary>
        IList<Codice.CM.Common.Merge.PendingMergeLink> GetMerges(
            Commands.Mount.MountPointId mountId,
            object itemId,
            ChangeTypes types)
        {
            IList<Codice.CM.Common.Merge.PendingMergeLink> itemMerges =
                new List<Codice.CM.Common.Merge.PendingMergeLink>();

            if (ChangeTypesClassifier.IsInModifiedCategory(types))
            {
                AddMerges(mFinder.GetMergesForModifiedItem(
                            mountId, itemId), itemMerges);
            }

            if (ChangeTypesClassifier.IsInDeletedCategory(types))
            {
                AddMerges(mFinder.GetMergesForDeletedItem(
                            mountId, itemId), itemMerges);
            }

            if (ChangeTypesClassifier.IsInMovedCategory(types))
            {
                AddMerges(mFinder.GetMergesForMovedItem(
                            mountId, itemId), itemMerges);
            }

            if (ChangeTypesClassifier.IsInAddedCategory(types))
            {
                AddMerges(mFinder.GetMergesForAddedItem(
                            mountId, itemId), itemMerges);
            }

            return itemMerges;
        }

        void AddMerges(
            IList<Codice.CM.Common.Merge.PendingMergeLink> merges,
            IList<Codice.CM.Common.Merge.PendingMergeLink> itemMerges)
        {
            // Null or empty finder results add nothing.
            if (merges == null || merges.Count == 0)
                return;

            foreach (Codice.CM.Common.Merge.PendingMergeLink mergeLink in merges)
            {
                // Duplicates are found with Contains on the list, which relies on PendingMergeLink
                // equality and scans the whole list for each link.
                if (itemMerges.Contains(mergeLink))
                    continue;

                itemMerges.Add(mergeLink);
            }
        }

        static string GetMergeTypeStr(Codice.CM.Common.MergeType type)
        {
            // Both plain and interval cherrypicks map to "Cherrypick", both subtractive kinds to
            // "Subtractive", and every other merge type to "Merge".
            switch (type)
            {
                case CM.Common.MergeType.Cherrypicking:
                case CM.Common.MergeType.IntervalCherrypick:
                    return CHERRYPICK_STR;

                case CM.Common.MergeType.CherrypickSubtractive:
                case CM.Common.MergeType.IntervalCherrypickSubtractive:
                    return SUBTRACTIVE_STR;
            }

            return MERGE_STR;
        }

        const string MERGE_STR = "Merge";
        const string CHERRYPICK_STR = "Cherrypick";
        const string SUBTRACTIVE_STR = "Subtractive";

        Commands.Merge.IChangedItemsMergesFinder mFinder;
        string mMergeFormat;
        string mMergeWithBaseFormat;
        string mMergePlusRepFormat;
        string mMergeWithBasePlusRepFormat;
    }

    /// <summary>
    /// Runs a controlled changes search over a changed-node tree and workspace tree, with a
    /// FileTypeChecker built from the global config and workspace.
    /// </summary>
    public class TestControlledChangesSearcher
        : ControlledChangesSearcher<WorkspaceTreeNode>
    {
        public TestControlledChangesSearcher(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            IAdaptTreeNode adaptTree,
            ICloakedFilter cloakedFilter)
            : base(wkInfo, options, adaptTree, cloakedFilter,
                new FileTypeChecker(globalConfig, wkInfo, false))
        {
        }

        public List<ChangeInfo> GetChanges(
            TreeChangedNode chgRoot,
            WorkspaceTreeNode wkRoot)
        {
            List<ChangeInfo> changes = new List<ChangeInfo>();

            // Processes from the workspace client path at infinite depth, filling the local list
            // that is then returned.
            ProcessChanges(
                mWkInfo.ClientPath,
                chgRoot,
                wkRoot,
                changes,
                SearchChanges.RecursionDepth.Infinity);

            return changes;
        }
    }

    internal abstract class DirectoryChangesMatcher : ChangesMatcher
    {
        protected override bool IsFsValidCandidate(
            ChangeInfo removedDir, ChangeInfo candidate)
        {
            // A candidate passes the file system check only when it is a directory; the removed
            // directory itself is not examined.
            return candidate.IsDirectory;
        }
    }

    internal class EmptyDirectoryChangesMatcher : DirectoryChangesMatcher
    {
        /// <summary>
        /// Matches when the candidate passes the base checks, is an empty directory, has the same
        /// last path segment as the removed directory, and the path level check passes, e.g.
        /// removed "/a/docs" and candidate "/b/docs" compare "docs" with "docs".
        /// </summary>
        internal bool IsMatch(
            ChangeInfo removedDir,
            string removedDirName,
            ChangeInfo candidate,
            int lvlsToMatch,
            out int matchedPathLvls)
        {
            // Set first so every early rejection reports -1 matched levels.
            matchedPathLvls = -1;

            if (!IsValidCandidate(removedDir, candidate))
                return false;

            if (!candidate.bIsEmptyDir)
                return false;

            if (!PathHelper.IsSameCleanPath(
                    removedDirName, Path.GetFileName(candidate.Path)))
            {
                return false;
            }

            return IsValidPathLvlsMatch(
                removedDir.Path, candidate.Path, lvlsToMatch, out matchedPathLvls);
        }

        /// <summary>
        /// Checks every candidate with zero levels to match, turns each hit into a moved change
        /// with similarity 1.0, and leaves the changes list unchanged.
        /// </summary>
        protected override IList<ChangeInfo> GetMatches(
            ChangeInfo removedDir,
            IList<ChangeInfo> changes)
        {
            string removedDirName = Path.GetFileName(removedDir.Path);
            List<ChangeInfo> matches = new List<ChangeInfo>();

            int dummy;
            foreach (ChangeInfo candidate in changes)
            {
                if (!IsMatch(removedDir, removedDirName, candidate, 0, out dummy))
                    continue;

                matches.Add(CreateMovedChange(removedDir, candidate, 1.0));
            }
            return matches;
        }

        protected override bool ProcessMatch(
            ChangeInfo removedDir,
            IList<ChangeInfo> changes,
            int lvlsToMatch)
        {
            string removedDirName = Path.GetFileName(removedDir.Path);

            // Walks from the end of the list, so the last matching candidate is combined, and
            // returns right after, so a call makes at most one move.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                ChangeInfo candidate = changes[i];
                int matchedPathLvls = -1;

                if (!IsMatch(
                        removedDir,
                        removedDirName,
                        candidate,
                        lvlsToMatch,
                        out matchedPathLvls))
                {
                    // Each failed candidate reports its matched level count, -1 for early
                    // rejections, through SetBestPathLvlMatch on the removed directory.
                    SetBestPathLvlMatch(removedDir, matchedPathLvls);
                    continue;
                }

                CombineRemovedAndPrivatedIntoMove(
                    removedDir, candidate, 1.0, i, changes);

                return true;
            }

            return false;
        }

        protected override bool CanMatched(
            ChangeInfo removedDir, int lvlsToMatch)
        {
            // Only removed directories that are empty take part in this matching.
            return removedDir.bIsEmptyDir;
        }
    }
}
