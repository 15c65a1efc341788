/*
 * Runs the inherited change search over filesystem, workspace and changed-tree roots that the
 * caller supplies. Every filter, option and reader comes from the base constructor, so GetChanges
 * only adds the three roots.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.Client.Common;
using static Codice.Client.Common.FsReader;

using Codice.Client.Commands.Tree;

namespace Codice.Client.BaseCommands
{
    public class TestDiskChangesSearcher : DiskChangesSearcher
    {
        public TestDiskChangesSearcher(
            WorkspaceInfo wkInfo, WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions,
            IWorkspaceTreeHandler treeHandler,
            ICloakedFilter cloakedFilter, IIgnoredFilter ignoredFilter,
            HiddenChangesFilesFilter hiddenChangedFilter,
            IChangesContentDownloader downloader, IFsNodeReader fsReader) :
                base(wkInfo, options, matchingOptions, treeHandler, cloakedFilter, ignoredFilter,
                    hiddenChangedFilter, downloader, fsReader)
        {
        }

        /// <summary>
        /// Builds a new list on each call, so separate calls share no results. The walk starts at
        /// the workspace client path, recurses without a depth limit and uses the protected state
        /// set at construction.
        /// </summary>
        public List<ChangeInfo> GetChanges(FsNode fsRoot, WorkspaceTreeNode wkRoot, TreeChangedNode chgRoot)
        {
            List<ChangeInfo> changes = new List<ChangeInfo>();
            ProcessChanges(
                mWkInfo.ClientPath, fsRoot, wkRoot, chgRoot, changes,
                SearchChanges.RecursionDepth.Infinity, mWkInfo, mOptions,
                mIgnoredFilter, mCloakedFilter, mTypesToSearch, mHiddenChangedFilter,
                mTreeHandler, mFsReader, mFileTypeChecker,
                new NeedPrivates(mTypesToSearch), null);

            // Runs only after the walk because it needs the complete list, and whatever it does
            // reaches the caller through that same list.
            SearchChanges.SplitModifiedMovedChanges.Split(
                changes, mOptions, mTypesToSearch, mFileTypeChecker);

            return changes;
        }
    }
}
