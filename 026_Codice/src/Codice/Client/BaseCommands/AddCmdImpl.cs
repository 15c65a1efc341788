/*
 * Runs the add command: it resolves and validates the requested paths, builds a tree of AddInfo
 * entries from them, optionally checks out their parent directories, and sends the entries to the
 * operations handler. Add drives the steps in a fixed order: platform path fixing, workspace
 * lookup, optional private-item search, existence checks, AddInfo building, parent checkout,
 * server add, notifications and read-only clearing. One FsReader over a cached node reader is
 * shared by every step that reads the disk. One error list collects per-item failures when
 * IgnoreFailed lets the command go on. SetFormatStrings must be called before Add for item and
 * error notifications to appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.LogWrapper;


namespace Codice.Client.BaseCommands
{
    internal class AddCmdImpl : CmdImpl
    {
        internal AddCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// Returns the operations handler's add result with locally gathered errors appended, or
        /// null when a CmException is reported through the error format string. checkedouts
        /// receives the parents the checkout step actually checked out, and stays null if an
        /// exception is thrown before that step.
        /// </summary>
        internal WkAddResult Add(
            string[] paths,
            AddOptions options,
            out IList checkedouts)
        {
            // Declared outside the try so the catch block can map an ITEM_EXISTS error back to a
            // full path through these entries.
            List<AddInfo> wkTreeAdded = null;
            checkedouts = null;

            try
            {
                // Filled by every step that honours IgnoreFailed; merged into the result's
                // SkippedErrors after the server add.
                IList<ItemError> errors = new List<ItemError>();

                // Path resolution, attribute checks, the private-item search and AddInfo building
                // all read through this same cached reader.
                FsReader fsReader = new FsReader(
                    new Codice.Client.Common.FsNodeReaders.CachedFsNodeReader());

                List<string> fixedPaths = FixPlatformPaths(paths, fsReader, options, errors);

                // Taken from the first path that belongs to a workspace; it is null when
                // IgnoreFailed skipped every path, and the filters below then fall back to global
                // configuration.
                WorkspaceInfo wkInfo = GetWorkspaceFromPaths(fixedPaths, options.IgnoreFailed);

                CheckItemAttributesOnDisk itemAttributesChecker = new CheckItemAttributesOnDisk(
                    fsReader,
                    GetFileTypeChecker(
                        GlobalConfig.Instance,
                        wkInfo, options.FileTypesFile));

                AddInfoBuilder addInfoBuilder = new AddInfoBuilder();
                addInfoBuilder.CmdNotifier = mCmdNotifier;
                addInfoBuilder.FsReader = fsReader;
                addInfoBuilder.ItemAttributesChecker = itemAttributesChecker;
                addInfoBuilder.IgnoredFilter = GetIgnoredFilter(
                    GlobalConfig.Instance,
                    wkInfo);

                // Each phase logs its elapsed milliseconds to the performance log, and start moves
                // forward after every phase so each figure covers only that phase.
                int start = Environment.TickCount;

                // With this option the requested paths are replaced by the private items found on
                // or under them, so controlled paths named by the caller are not passed on.
                if (options.SearchForPrivatePaths)
                {
                    fixedPaths = FindPrivateItemsOnPaths(
                        fixedPaths,
                        addInfoBuilder,
                        options.Recurse,
                        options.SkipIgnored,
                        fsReader,
                        wkInfo);

                    int now = Environment.TickCount; // Performance test
                    mPerfLog.InfoFormat("Add - Find Private Files: {0} ms", now - start);
                    start = now;
                }

                // Runs after the private search, so only the surviving paths are checked; with
                // IgnoreFailed, missing or too-long paths are removed from fixedPaths in place.
                CheckItemsExist(
                    fixedPaths,
                    options.NeedCheckPlatformPath,
                    options.IgnoreFailed,
                    errors,
                    itemAttributesChecker);

                int end = Environment.TickCount; // Performance test
                mPerfLog.InfoFormat("Add - Check Items Exist: {0} ms", end - start);
                start = end;

                // The returned list holds only root entries; entries for children hang below them.
                wkTreeAdded = addInfoBuilder.BuildAddInfos(fixedPaths, options, errors);

                int endBuild = Environment.TickCount; // Performance test
                mPerfLog.InfoFormat("Add - Build Add Info: {0} ms", endBuild - start);
                start = endBuild;

                // Parents are checked out before the items are added under them; this step logs
                // its own timing.
                checkedouts = CheckoutParents(wkTreeAdded, options);

                // Reset so the server add figure excludes the checkout time already logged inside
                // CheckoutParents.
                start = Environment.TickCount;
                IOperationsHandler operationsHandler =
                    CmConnection.Get().GetOperationsHandler();

                WkAddResult result =
                    operationsHandler.AddItem(wkTreeAdded, GetOpAddOptions(options));

                int endAdd = Environment.TickCount; // Performance test
                mPerfLog.InfoFormat("Add - Server Add: {0} ms", endAdd - start);
                start = endAdd;

                // Local errors join the server's skipped errors, so callers see one combined list.
                if (errors.Count > 0)
                    result.SkippedErrors.AddRange(errors);

                NotifyItemsAdded(result.AddWkTreeNode);

                // Runs only when the client keeps files read-only; added files are made writable,
                // and their failures go into the same SkippedErrors list.
                if (ClientConfig.Get().SetFilesAsReadOnly())
                {
                    SetNonReadOnlyAttribute(result.AddWkTreeNode, result.SkippedErrors, options.IgnoreFailed);
                }

                int endReadOnly = Environment.TickCount; // Performance test
                mPerfLog.InfoFormat("Add - Set NonReadOnly: {0} ms", endReadOnly - start);

                return result;
            }
            catch(CmException ex)
            {
                // With an error format string set, the exception becomes a notification with the
                // affected path and message, and Add returns null; otherwise it is rethrown.
                // Exceptions other than CmException always propagate.
                if (mErrorFormatString != null)
                {
                    NotifyError(
                        string.Format(
                            mErrorFormatString, GetPathFromException(ex, wkTreeAdded),
                            ex.Message));

                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Without a workspace the filter uses global configuration only; with one, it is created
        /// for the workspace root path.
        /// </summary>
        static IIgnoredFilter GetIgnoredFilter(
            IGlobalConfig globalConfig, WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return new IgnoredFilesFilter(globalConfig, true);

            return WkIgnoredFilesFilter.CreateForWorkspace(
                globalConfig,
                wkInfo.ClientPath,
                true);
        }

        /// <summary>
        /// Returns the private, non-ignored items on or below the given paths. A private path is
        /// taken whole and not descended. A non-private directory is scanned for private children
        /// only when bRecurse is set, and a non-private path in non-recursive mode yields nothing.
        /// Example: with bRecurse, a controlled directory src holding private new.txt and
        /// controlled old.txt yields only src/new.txt.
        /// </summary>
        static List<string> FindPrivateItemsOnPaths(
            List<string> paths,
            AddInfoBuilder addInfoBuilder,
            bool bRecurse,
            bool bSkipIgnored,
            FsReader fsReader,
            WorkspaceInfo wkInfo)
        {
            List<string> retList = new List<string>();

            IWorkspaceTreeHandler wktreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            IList<string> pathsToProcess = paths;
            if (bRecurse)
                pathsToProcess = PathHelper.FilterPathsForRecursiveOperation(paths.ToArray());

            foreach (string path in pathsToProcess)
            {
                WktreeNodeStatus status = wktreeHandler.GetWorkspaceTreeNodeStatus(
                    wkInfo, path);

                FsNode node = fsReader.GetFsNodeFromPath(path);

                // if it is private and not ignored
                if (status == WktreeNodeStatus.Private && !(bSkipIgnored && addInfoBuilder.IsIgnored(path)))
                {
                    retList.Add(path);
                    continue;
                }

                // if it is a dir and has private children
                if (node.IsDir && bRecurse)
                    AddPrivateChildren(fsReader, path, wktreeHandler, wkInfo, addInfoBuilder, bRecurse, retList);
            }
            return retList;
        }

        /// <summary>
        /// Walks the entries under parentPath depth-first, collecting private children and not
        /// descending into them, while non-private directories are searched further. Children go
        /// through the ignore filter whatever the skip-ignored option says, and each ignored child
        /// triggers the builder's excluded notification.
        /// </summary>
        static void AddPrivateChildren(FsReader fsReader, string parentPath, IWorkspaceTreeHandler treeHandler,
            WorkspaceInfo wkInfo, AddInfoBuilder addInfoBuilder, bool bRecurse, List<string> paths)
        {
            IList<FsNode> nodes = fsReader.GetNodes(parentPath);
            foreach (FsNode node in nodes)
            {
                string currentPath = Path.Combine(parentPath, node.Name);
                WktreeNodeStatus status = treeHandler.GetWorkspaceTreeNodeStatus(
                    wkInfo, currentPath);

                if (status == WktreeNodeStatus.Private & !addInfoBuilder.IsIgnored(currentPath))
                {
                    paths.Add(currentPath);
                    continue;
                }

                // if it is a dir and has private children
                if (node.IsDir && bRecurse)
                    AddPrivateChildren(fsReader, currentPath, treeHandler, wkInfo, addInfoBuilder, bRecurse, paths);
            }
        }

        /// <summary>
        /// Returns the workspace of the first path that resolves to one, and later paths are not
        /// looked up. Unresolvable paths are skipped under bIgnoreFailed and otherwise raise
        /// ISNOT_WK with the path as argument, which GetPathFromException reads back. Null or empty
        /// input, or every path skipped, gives null.
        /// </summary>
        static WorkspaceInfo GetWorkspaceFromPaths(IList<string> paths, bool bIgnoreFailed)
        {
            if (paths == null ||
                paths.Count == 0)
                return null;

            foreach (string path in paths)
            {
                WorkspaceInfo wkInfo = CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);

                if (wkInfo != null)
                    return wkInfo;

                if (bIgnoreFailed)
                    continue;

                throw new CmException("ISNOT_WK", new object[] { path });
            }
            return null;
        }

        /// <summary>
        /// A file-types file given in the options takes precedence over the workspace and global
        /// file type configuration.
        /// </summary>
        static IFileTypeChecker GetFileTypeChecker(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            string fileTypesFile)
        {
            if (!string.IsNullOrEmpty(fileTypesFile))
                return new CustomFileTypeChecker(fileTypesFile, true);

            return new FileTypeChecker(globalConfig, wkInfo, true);
        }

        /// <summary>
        /// Maps the two add options to server flags; with neither set the result is
        /// OpAddOptions.None.
        /// </summary>
        OpAddOptions GetOpAddOptions(AddOptions options)
        {
            OpAddOptions addOptions = OpAddOptions.None;

            if (options.SkipUnderModifiableXlinkCheck)
                addOptions |= OpAddOptions.SkipUnderModifiableXlinkCheck;

            if (options.IgnoreFailed)
                addOptions |= OpAddOptions.IgnoreFailed;

            return addOptions;
        }

        /// <summary>
        /// When platform path checking is on, each path is resolved through
        /// PathResolver.GetPathWithSymlink; otherwise a plain copy of the input is returned. A path
        /// that fails to resolve aborts the command unless IgnoreFailed is set, in which case it is
        /// recorded and dropped, so the result can be shorter than the input.
        /// </summary>
        List<string> FixPlatformPaths(
            string[] paths,
            IFsReader fsReader,
            AddOptions options,
            IList<ItemError> errors)
        {
            if (!options.NeedCheckPlatformPath)
                return new List<string>(paths);

            int start = Environment.TickCount;

            PathResolver pathResolver = new PathResolver(fsReader);

            List<string> pathsToProcess = new List<string>(paths.Length);
            foreach (string path in paths)
            {
                try
                {
                    pathsToProcess.Add(pathResolver.GetPathWithSymlink(path, true));
                }
                catch(Exception ex)
                {
                    if (!options.IgnoreFailed)
                        throw;

                    errors.Add(new ItemError(path, ex));
                }
            }

            mPerfLog.InfoFormat("Add - Fix PlatformPaths: {0} ms", Environment.TickCount - start);
            return pathsToProcess;
        }

        /// <summary>
        /// Checks out the parent directory of each root AddInfo in a single request for all
        /// distinct parents, and returns the names the server reports as checked out. Only roots
        /// are seen here because child entries live inside their parents' trees. Example: roots
        /// wk\a\x.txt and wk\a\y.txt lead to one checkout of wk\a. Returns an empty list when the
        /// option is off or there is nothing to add.
        /// </summary>
        List<string> CheckoutParents(List<AddInfo> infos, AddOptions options)
        {
            List<string> checkedoutOkList = new List<string>();
            if(!options.CheckoutParent || infos == null || infos.Count == 0)
                return checkedoutOkList;

            int start = Environment.TickCount;

            // Used as a set to drop duplicate parents; keys use the default case-sensitive string
            // comparison.
            Dictionary<string, object> checkoutList = new Dictionary<string, object>();

            foreach(AddInfo info in infos)
            {
                string parent = PathHelper.GetParentPath(info.Name, Path.DirectorySeparatorChar);

                if(checkoutList.ContainsKey(parent))
                    continue;

                checkoutList.Add(parent,null);
            }

            IOperationsHandler operationsHandler = CmConnection.Get().GetOperationsHandler();

            WkCheckoutResult checkoutResult = operationsHandler.OpCheckout(
                new List<string>(checkoutList.Keys).ToArray(),
                GetOpCheckoutOptions(options));

            foreach (WorkspaceTreeNode checkedout in checkoutResult.WkNodes)
                checkedoutOkList.Add(checkedout.Name);

            mPerfLog.InfoFormat("Add - Checkout parents: {0} ms", Environment.TickCount - start);

            return checkedoutOkList;
        }

        OpCheckoutOptions GetOpCheckoutOptions(AddOptions options)
        {
            // SkipLock is always included; the other flags mirror the add options.
            OpCheckoutOptions checkoutOptions = OpCheckoutOptions.SkipLock;

            if (options.SkipUnderModifiableXlinkCheck)
                checkoutOptions |= OpCheckoutOptions.SkipUnderModifiableXlinkCheck;

            if (options.IgnoreFailed)
                checkoutOptions |= OpCheckoutOptions.IgnoreFailed;

            return checkoutOptions;
        }

        /// <summary>
        /// Picks the path to show in an add error from the exception arguments by message key: the
        /// first argument for the listed keys, the second for PARENT_CO, and an empty string for
        /// any other key.
        /// </summary>
        string GetPathFromException(
            CmException ex, List<AddInfo> infos)
        {
            if (ex.KeyMessage == "CMD_GENERIC_ITEMDOESNOTEXIST" ||
                ex.KeyMessage == "ISNOT_WK" ||
                ex.KeyMessage == "PARENT_NOT_IN_REP")
            {
                return ex.GetExceptionArguments()[0] as string;
            }

            if (ex.KeyMessage == "ITEM_EXISTS")
            {
                string path = ex.GetExceptionArguments()[0] as string;

                if (path == null || infos == null)
                {
                    return string.Empty;
                }

                // The ITEM_EXISTS path has forward slashes normalized and is then matched as a
                // suffix of the root entry names, first match winning. Example: src\a.txt matches
                // C:\wk\src\a.txt by comparing its last 9 characters. Names no longer than the
                // path are skipped.
                path = path.Replace(@"/", Path.DirectorySeparatorChar.ToString());

                foreach (AddInfo info in infos)
                {
                    if (info.Name.Length <= path.Length)
                        continue;

                    if (PathHelper.IsSamePath(
                        info.Name.Substring(info.Name.Length - path.Length, path.Length),
                        path))
                    {
                        return info.Name;
                    }
                }

                return string.Empty;
            }

            if (ex.KeyMessage == "PARENT_CO")
            {
                return ex.GetExceptionArguments()[1] as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet visited. Each path must fit
        /// the 1000-character item path limit and exist on disk. Failures abort or, with
        /// bContinueOnError, are recorded and the path is removed from the caller's list.
        /// </summary>
        void CheckItemsExist(
            List<string> paths, bool bNeedCheckPlatformPath, bool bContinueOnError,
            IList<ItemError> errors, CheckItemAttributesOnDisk itemAttributesChecker)
        {
            for (int i = paths.Count - 1; i >= 0; --i)
            {
                string path = paths[i];
                try
                {
                    ArgumentsCheck.CheckFieldSize(
                        path, LocalizedField.GetItemPathField(),
                        1000);

                    if (itemAttributesChecker.IsOnDisk(path))
                        continue;

                    throw new CmException("CMD_GENERIC_ITEMDOESNOTEXIST", new object[] { path });
                }
                catch(Exception ex)
                {
                    if (!bContinueOnError)
                        throw;

                    errors.Add(new ItemError(path, ex));
                    paths.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Does nothing when no item format string was set; each added tree is reported starting at
        /// its root path.
        /// </summary>
        void NotifyItemsAdded(
            AddWorkspaceTreeNode[] addWorkspaceTreeNode)
        {
            if (mFormatString == null)
                return;

            foreach (AddWorkspaceTreeNode added in addWorkspaceTreeNode)
            {
                NotifyItemsAddedRecursively(added.Node, added.RootPath);
            }
        }

        /// <summary>
        /// Reports the node's own path, then each child: directory children recurse and file
        /// children are reported directly, always with 0 as the second format argument. Example:
        /// root path C:\wk with node src holding a.txt reports C:\wk\src, then C:\wk\src\a.txt.
        /// </summary>
        void NotifyItemsAddedRecursively(
            WorkspaceTreeNode treeNode,
            string parentPath)
        {
            parentPath = Path.Combine(parentPath, treeNode.Name);

            NotifyMessage(string.Format(mFormatString, parentPath, 0));

            if (!treeNode.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in treeNode.Children)
            {
                string childPath = Path.Combine(parentPath, child.Name);

                if (child.RevInfo.Type == EnumRevisionType.enDirectory)
                {
                    NotifyItemsAddedRecursively(child, parentPath);
                    continue;
                }

                NotifyMessage(string.Format(mFormatString, childPath, 0));
            }
        }

        /// <summary>
        /// Errors are appended to the SkippedErrors list that Add passes in from the result.
        /// </summary>
        void SetNonReadOnlyAttribute(AddWorkspaceTreeNode[] addWorkspaceTreeNode, List<ItemError> errors, bool bContinueOnError)
        {
            foreach (AddWorkspaceTreeNode added in addWorkspaceTreeNode)
            {
                SetNonReadOnlyAttributeRecursively(added.Node, added.RootPath, errors, bContinueOnError);
            }
        }

        /// <summary>
        /// Only file children are made writable; the node passed in only extends the path, and
        /// directory children recurse. Files no longer on disk are skipped, and a failure aborts
        /// unless bContinueOnError records it.
        /// </summary>
        void SetNonReadOnlyAttributeRecursively(WorkspaceTreeNode treeNode, string parentPath, List<ItemError> errors, bool bContinueOnError)
        {
            parentPath = Path.Combine(parentPath, treeNode.Name);

            if (!treeNode.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in treeNode.Children)
            {
                string childPath = Path.Combine(parentPath, child.Name);

                if (child.RevInfo.Type == EnumRevisionType.enDirectory)
                {
                    SetNonReadOnlyAttributeRecursively(child, parentPath, errors, bContinueOnError);
                    continue;
                }

                try
                {
                    if (!File.Exists(childPath))
                        continue;

                    BaseServices.SetNonReadOnlyAttributes(childPath);
                }
                catch(Exception ex)
                {
                    if (!bContinueOnError)
                        throw;

                    errors.Add(new ItemError(childPath, ex));
                }
            }
        }

        /// <summary>
        /// formatString receives the item path as {0}; errorFormatString receives the path and the
        /// exception message. A null item format turns item notifications off, and a null error
        /// format makes Add rethrow CmExceptions.
        /// </summary>
        public void SetFormatStrings(
            string formatString,
            string errorFormatString)
        {
            mFormatString = formatString;
            mErrorFormatString = errorFormatString;
        }

        string mFormatString;
        string mErrorFormatString;

        /// <summary>
        /// One static logger, shared by all instances, for the per-phase timings.
        /// </summary>
        static readonly ILog mPerfLog = LogManager.GetLogger("Performance");
    }
}
