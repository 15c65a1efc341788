/*
 * Turns the undo command line into an UndoOptions object, finds the workspace changes that match
 * its paths and change types, and reverts them. UndoCmd.Execute checks the options and resolves
 * each path argument into items and directories. Wildcards and symlinks are resolved here, and
 * duplicates and paths already covered are removed. With --getpaths it only prints the result.
 * When IsWorkspaceChangesetDeleted.Check reports true, it asks for confirmation and widens the
 * options to the whole workspace. UndoCmdImpl.Execute then expands the paths and queries workspace
 * status with file-content checking switched off. It filters the changes and applies the undo
 * while the workspace is locked and a transaction is open. The options object and one FsReader
 * pass from the first class to the second.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Client.Common.FsNodeReaders;


namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Console front end: it validates arguments, builds UndoCmdImpl.UndoOptions, and handles the
    /// deleted-changeset confirmation before handing off to UndoCmdImpl.
    /// </summary>
    public class UndoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UNDO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UNDO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UNDO");
        }

        /// <summary>
        /// Returns 1 on invalid options, on incompatible flags, or when a deleted changeset needs
        /// an interactive session. Returns 0 for --getpaths and when the user declines discarding
        /// changes. Otherwise returns whatever UndoCmdImpl.Execute returns.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Wildcards are left unexpanded so that GetItemsAndDirectoriesFromPathArgument can
            // split each pattern itself and match it through the FsReader.
            cla.DontExpandWildcards();

            string strErrorMessage;

            if (!CheckCommandOptions.Check(cla, GetOptions(), out strErrorMessage))
            {
                notifier.NotifyError(strErrorMessage);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Must run before GetUndoOptions, which copies mbMachineReadable and the three
            // separator fields into the options.
            ReadMachineReadableOptions(cla);

            // The same reader instance is used for path resolution here and again by ExtractPaths
            // inside UndoCmdImpl.
            FsReader fsReader = new FsReader(new CachedFsNodeReader());

            UndoCmdImpl.UndoOptions options = GetUndoOptions(notifier, cla, fsReader);
            if (options == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Prints the resolved items, directories and recursion flag, and undoes nothing.
            if (options.GetPaths)
            {
                NotifyPaths(notifier, options.Items, options.Directories, options.IsRecursive);
                return 0;
            }

            // Unless the command is both silent and covers every change type, an interactive
            // session is required. Either --force-interactive or non-redirected input counts as
            // interactive. Example: --silent alone gives Flags All, so the command proceeds
            // without asking. --silent --changed with redirected input and no --force-interactive
            // returns 1.
            if (IsWorkspaceChangesetDeleted.Check(options.wkInfo))
            {
                bool bSilentAndAll = options.IsSilent && options.Flags == UndoFlags.All;
                bool bInteractiveForced = cla["--force-interactive"] != null
                    || !BaseConsoleCmd.IsInputRedirected;

                if (!bSilentAndAll && !bInteractiveForced)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangesetDiscardAllChangesNotInteractive));
                    return 1;
                }

                // Declining the question ends the command with 0, not with an error.
                if (!bSilentAndAll
                    && !CliUndoDeletedChangesetChangesQuestion.AllowDiscardAll(
                        GetConsolePrinter(), GetConsoleReader()))
                    return 0;

                // Replaces whatever paths and filters the user gave.
                SetOptionsForDeletedChangeset(options);
            }

            UndoCmdImpl impl = new UndoCmdImpl(this);

            return impl.Execute(options, fsReader);
        }

        /// <summary>
        /// Forces a recursive undo of all change types from the workspace root. It drops the user's
        /// path list and the --checkedout, --unchanged and --dir-only restrictions. It also sets
        /// HandleDeletedChangeset, which later triggers a workspace update and an extra
        /// undo-checkout modifier.
        /// </summary>
        static void SetOptionsForDeletedChangeset(UndoCmdImpl.UndoOptions undoOptions)
        {
            undoOptions.HandleDeletedChangeset = true;
            undoOptions.Items.Clear();
            undoOptions.Directories.Clear();
            undoOptions.Directories.Add(undoOptions.wkInfo.ClientPath);
            undoOptions.IsRecursive = true;
            undoOptions.Flags = UndoFlags.All;
            undoOptions.OnlyCheckedOut = false;
            undoOptions.OnlyUnchanged = false;
            undoOptions.DirOnly = false;
        }

        /// <summary>
        /// Returns null only when --silent and machine-readable output are both requested; the
        /// caller then prints usage and returns 1.
        /// </summary>
        UndoCmdImpl.UndoOptions GetUndoOptions(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            FsReader fsReader)
        {
            UndoCmdImpl.UndoOptions result = new UndoCmdImpl.UndoOptions();

            result.GetPaths = cla["--getpaths"] != null;
            result.DirOnly = cla["--dir-only"] != null;
            result.Symlink = cla["--symlink"] != null;
            // This value is overwritten: GetUndoPaths receives it by ref and first resets it to
            // false. It ends true only when recursive resolution produced a directory or a
            // universal wildcard match. Example: "-r file.txt" resolves to one item and leaves
            // IsRecursive false.
            result.IsRecursive = cla.IsRecursive();

            result.OnlyCheckedOut = cla["--checkedout"] != null;
            result.OnlyUnchanged = cla["--unchanged"] != null;

            GetUndoPaths(cla, fsReader, result.Symlink, result.DirOnly,
                out result.Items, out result.Directories, ref result.IsRecursive);

            // Only the first resolved path chooses the workspace. With no paths, the current
            // workspace is used.
            if (result.Items.Count > 0)
                result.wkInfo = GetWorkspaceFromPath(result.Items[0]);
            else if (result.Directories.Count > 0)
                result.wkInfo = GetWorkspaceFromPath(result.Directories[0]);
            else result.wkInfo = GetCurrentWorkspace(true);

            // With no type flag, every type is undone. For example, --moved alone gives Flags
            // Moved, and no flag gives All.
            result.Flags = UndoFlags.None;
            if (cla["--changed"] != null) result.Flags |= UndoFlags.Changed;
            if (cla["--deleted"] != null) result.Flags |= UndoFlags.Deleted;
            if (cla["--moved"] != null) result.Flags |= UndoFlags.Moved;
            if (cla["--added"] != null) result.Flags |= UndoFlags.Added;
            if (result.Flags == UndoFlags.None) result.Flags = UndoFlags.All;

            result.IsSilent = cla["--silent"] != null;

            result.IsMachineReadable = mbMachineReadable;
            if (result.IsSilent && result.IsMachineReadable)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmUndoIncompatibleFlags));
                return null;
            }

            // The separators are copied only in machine-readable mode; otherwise they stay null.
            if (!result.IsMachineReadable)
                return result;

            result.StartLineSeparator = mStartLineSeparator;
            result.EndLineSeparator = mEndLineSeparator;
            result.FieldSeparator = mFieldSeparator;

            return result;
        }

        /// <summary>
        /// Fills items and directories and decides the recursion flag. With no path argument, it
        /// falls back to the pattern "*" and returns early, so RemoveRedundantPaths is not applied
        /// in that case.
        /// </summary>
        void GetUndoPaths(
            CommandLineArguments cla,
            FsReader fsReader,
            bool bProcessSymlinks,
            bool bDirOnly,
            out List<string> items,
            out List<string> directories,
            ref bool isRecursive)
        {
            items = new List<string>();
            directories = new List<string>();
            isRecursive = false;

            // PeekArgument does not consume the argument; the ReadArgument loop below consumes
            // each one in turn.
            if (string.IsNullOrEmpty(cla.PeekArgument()))
            {
                GetItemsAndDirectoriesFromPathArgument(
                    "*", cla, bProcessSymlinks, bDirOnly, fsReader,
                    ref items, ref directories, ref isRecursive);
                return;
            }

            string strArgument = null;

            while ((strArgument = cla.ReadArgument()) != null)
            {
                GetItemsAndDirectoriesFromPathArgument(
                    strArgument, cla, bProcessSymlinks, bDirOnly, fsReader,
                    ref items, ref directories, ref isRecursive);
            }

            RemoveRedundantPaths(isRecursive, ref items, ref directories);
        }

        /// <summary>
        /// Normalizes one argument, splits off any wildcard, and resolves symlinks through
        /// CommandLinePaths.GetPath. It then decides whether the path is a directory and dispatches
        /// to the recursive or non-recursive collector, which appends to the shared lists.
        /// </summary>
        void GetItemsAndDirectoriesFromPathArgument(
            string argument,
            CommandLineArguments cla,
            bool bProcessSymlinks,
            bool bDirOnly,
            FsReader fsReader,
            ref List<string> items,
            ref List<string> directories,
            ref bool isRecursive)
        {
            // Dropping a trailing separator lets "src" and "src/" fall into the same entry in the
            // path dictionaries later.
            string fsNodePath = PathHelper.RemoveLastSlash(argument, Path.DirectorySeparatorChar);

            bool bContainsWildcard = CommandLineArguments.ContainsWildcards(fsNodePath);

            CommandLineArguments.WildcardArgument wildCardArgs = null;

            if (bContainsWildcard)
            {
                wildCardArgs = CommandLineArguments.GetWildCardArgument(fsNodePath);

                // The wildcard's directory is made absolute and becomes the node path. The
                // workspace lookup and directory test below then work on that directory, not on
                // the pattern.
                wildCardArgs = new CommandLineArguments.WildcardArgument(
                    Path.GetFullPath(wildCardArgs.Directory), wildCardArgs.Wildcard);

                fsNodePath = wildCardArgs.Directory;
            }

            fsNodePath = CommandLinePaths.GetPath(fsNodePath, bProcessSymlinks);

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(fsNodePath);

            // The workspace root counts as a directory without asking the reader.
            bool isDirectory = true;

            if (!PathHelper.IsSamePath(fsNodePath, wkInfo.ClientPath))
                isDirectory = fsReader.GetFsNodeFromPath(fsNodePath).IsDir;

            // Reads the raw recursive flag from the command line. The ref isRecursive only records
            // whether recursion actually applies to a directory.
            if (cla.IsRecursive())
            {
                GetItemsAndDirectories_Recursive(
                    fsNodePath, isDirectory, bDirOnly, bContainsWildcard, wildCardArgs, fsReader,
                    ref items, ref directories, ref isRecursive);

                return;
            }

            GetItemsAndDirectories_NonRecursive(
                fsNodePath, isDirectory, bDirOnly, bContainsWildcard, wildCardArgs, fsReader,
                ref items, ref directories);
        }

        /// <summary>
        /// With a wildcard, the first GetMatchingItems call is skipped for --dir-only, and both
        /// calls add to items, so nothing goes to directories. Without a wildcard, a file becomes
        /// an item unless --dir-only is set. A directory becomes an item under --dir-only, and
        /// otherwise goes to directories.
        /// </summary>
        static void GetItemsAndDirectories_NonRecursive(
            string path,
            bool isDir,
            bool bDirOnly,
            bool bContainsWildcard,
            CommandLineArguments.WildcardArgument wildcardArg,
            FsReader fsReader,
            ref List<string> items,
            ref List<string> directories)
        {
            if (bContainsWildcard)
            {
                if (!bDirOnly)
                {
                    items.AddRange(CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, false, true, false));
                }

                items.AddRange(CommandLineArguments.GetMatchingItems(
                    fsReader, wildcardArg, true, false, false));
                return;
            }

            if (!bDirOnly && !isDir)
            {
                items.Add(path);
                return;
            }

            // A plain file combined with --dir-only is dropped entirely.
            if (!isDir) return;

            if (bDirOnly)
            {
                items.Add(path);
                return;
            }

            // Listed directories are expanded later by ExtractPaths into their direct files plus
            // the directory itself.
            directories.Add(path);
        }

        /// <summary>
        /// Recursive counterpart. A directory given without --dir-only goes to directories and sets
        /// isRecursive, and its contents are matched later by containment. A universal wildcard
        /// splits its matches between items and directories and also sets isRecursive. Any other
        /// wildcard, or --dir-only, expands eagerly into items and leaves isRecursive as it was.
        /// </summary>
        static void GetItemsAndDirectories_Recursive(
            string path,
            bool isDir,
            bool bDirOnly,
            bool bContainsWildcard,
            CommandLineArguments.WildcardArgument wildcardArg,
            FsReader fsReader,
            ref List<string> items,
            ref List<string> directories,
            ref bool isRecursive)
        {
            if (bContainsWildcard)
            {
                if (bDirOnly)
                {
                    items.AddRange(CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, true, false, true));
                    return;
                }

                if (wildcardArg.IsUniversalMatch())
                {
                    items.AddRange(CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, false, true, false));

                    directories.AddRange(CommandLineArguments.GetMatchingItems(
                        fsReader, wildcardArg, true, false, false));

                    // Together with the plain-directory case below, this is one of only two
                    // branches that switch recursion on.
                    isRecursive = true;
                    return;
                }

                items.AddRange(CommandLineArguments.GetMatchingItems(
                    fsReader, wildcardArg, true, true, true));
                return;
            }

            if (!bDirOnly && !isDir)
            {
                items.Add(path);
                return;
            }

            if (!isDir) return;

            // --dir-only adds the directory plus every match under it with pattern "*" as items.
            // isRecursive therefore stays false for this path.
            if (bDirOnly)
            {
                items.Add(path);

                items.AddRange(CommandLineArguments.GetMatchingItems(
                    fsReader,
                    new CommandLineArguments.WildcardArgument(path, "*"),
                    true, false, true));

                return;
            }

            directories.Add(path);
            isRecursive = true;
        }

        /// <summary>
        /// Removes duplicates from items and from directories using PathHelper's path comparer,
        /// then drops paths that are already covered. Which filter applies depends on isRecursive.
        /// </summary>
        static void RemoveRedundantPaths(
            bool isRecursive,
            ref List<string> items,
            ref List<string> directories)
        {
            Dictionary<string, bool> uniqueItems = new Dictionary<string, bool>(
                PathHelper.GetPathComparer());

            foreach (string item in items)
                uniqueItems[item] = true;

            Dictionary<string, bool> uniqueDirectories = new Dictionary<string, bool>(
                PathHelper.GetPathComparer());

            foreach (string directory in directories)
                uniqueDirectories[directory] = true;

            if (!isRecursive)
            {
                FilterNotRecursive(uniqueItems, uniqueDirectories, out items, out directories);
                return;
            }

            FilterRecursive(uniqueItems, uniqueDirectories, out items, out directories);
        }

        /// <summary>
        /// Drops an item that is an existing directory also listed in directories, or an existing
        /// file whose parent is listed. ExtractPaths adds both of those again when it expands that
        /// directory. Example: items {a/x.txt} and directories {a} leave items empty. A path that
        /// exists neither as a file nor as a directory, such as one deleted locally, is kept.
        /// </summary>
        static void FilterNotRecursive(
            Dictionary<string, bool> uniqueItems,
            Dictionary<string, bool> uniqueDirectories,
            out List<string> items,
            out List<string> directories)
        {
            List<string> redundantItems = new List<string>();

            foreach (string item in uniqueItems.Keys)
            {
                // These checks query the disk, not the FsReader.
                if (Directory.Exists(item) && uniqueDirectories.ContainsKey(item))
                {
                    redundantItems.Add(item);
                    continue;
                }

                if (File.Exists(item) && uniqueDirectories.ContainsKey(Directory.GetParent(item).FullName))
                {
                    redundantItems.Add(item);
                    continue;
                }
            }

            foreach (string item in redundantItems)
                uniqueItems.Remove(item);

            items = new List<string>(uniqueItems.Keys);
            directories = new List<string>(uniqueDirectories.Keys);
        }

        /// <summary>
        /// Any item lying under a listed directory is dropped, because recursive containment in
        /// GetChangesToUndo already covers it. The directory list itself goes through
        /// PathHelper.FilterPathsForRecursiveOperation.
        /// </summary>
        static void FilterRecursive(
            Dictionary<string, bool> uniqueItems,
            Dictionary<string, bool> uniqueDirectories,
            out List<string> items,
            out List<string> directories)
        {
            List<string> redundantItems = new List<string>();

            foreach (string item in uniqueItems.Keys)
            {
                if (ContainsParent(uniqueDirectories.Keys, item))
                    redundantItems.Add(item);
            }

            foreach (string item in redundantItems)
                uniqueItems.Remove(item);

            items = new List<string>(uniqueItems.Keys);

            directories = new List<string>(
                PathHelper.FilterPathsForRecursiveOperation(
                    new List<string>(uniqueDirectories.Keys).ToArray()));
        }

        /// <summary>
        /// Linear scan, so the filtering above costs items times directories comparisons.
        /// </summary>
        static bool ContainsParent(ICollection<string> directories, string item)
        {
            foreach (string directory in directories)
            {
                if (PathHelper.IsParentOf(directory, item))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes one "ITEM" line per item, then one "DIRECTORY" line per directory, each with an
        /// absolute path. The last line is "RECURSIVE True" or "RECURSIVE False", following the
        /// bool's default formatting.
        /// </summary>
        static void NotifyPaths(
            ICmdNotifier notifier,
            List<string> items,
            List<string> directories,
            bool bRecursive)
        {
            string strPath;

            foreach (string item in items)
            {
                strPath = item;
                notifier.NotifyMessage(string.Format("ITEM {0}", Path.GetFullPath(strPath)));
            }

            foreach (string directory in directories)
            {
                strPath = directory;
                notifier.NotifyMessage(string.Format("DIRECTORY {0}", Path.GetFullPath(strPath)));
            }

            notifier.NotifyMessage(string.Format("RECURSIVE {0}", bRecursive));
        }

        /// <summary>
        /// The accepted options passed to CheckCommandOptions.Check in Execute. The
        /// machine-readable options are appended by KnownCommandOptions.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>
            {
                "--symlink", "-r", "--recursive",
                "--checkedout", "--unchanged",
                "--changed", "--deleted", "--moved", "--added",
                "--silent", "--getpaths", "--dir-only",
                "--force-interactive"
            };

            KnownCommandOptions.MachineReadable.Add(options);
            return options;
        }
    }

    /// <summary>
    /// Performs the undo from prepared options. Messages go through mCmdNotifier, which the base
    /// class receives from the constructor.
    /// </summary>
    public class UndoCmdImpl : CmdImpl
    {
        public UndoCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// Expands the input paths, selects the matching changes, and undoes them. It returns 1
        /// only when Undo returns false, which happens when the final workspace update reports
        /// errors. Exceptions propagate to the caller.
        /// </summary>
        public int Execute(UndoCmdImpl.UndoOptions options, FsReader fsReader)
        {
            List<string> inputPaths = ExtractPaths(options, fsReader);

            List<ChangeInfo> changes = GetChangesToUndo(
                mCmdNotifier, options, inputPaths);

            return Undo(mCmdNotifier, options, changes) ? 0 : 1;
        }

        /// <summary>
        /// Maps undo flags to the change types a change must intersect to be kept; --checkedout
        /// overrides every flag. Example: Flags Added|Moved gives Added|Copied|LocallyMoved|Moved.
        /// --unchanged always adds the changed group.
        /// </summary>
        static ChangeTypes GetChangeTypes(UndoCmdImpl.UndoOptions options)
        {
            if (options.OnlyCheckedOut)
                return ChangeTypes.CheckedOut;

            ChangeTypes changeTypes = ChangeTypes.None;
            if (IsFlagSet(options.Flags, UndoFlags.Added))
                changeTypes |= ChangeTypes.Added | ChangeTypes.Copied;

            if (IsFlagSet(options.Flags, UndoFlags.Moved))
                changeTypes |= ChangeTypes.LocallyMoved | ChangeTypes.Moved;

            if (IsFlagSet(options.Flags, UndoFlags.Deleted))
                changeTypes |= ChangeTypes.Deleted | ChangeTypes.LocallyDeleted;

            if (options.OnlyUnchanged || IsFlagSet(options.Flags, UndoFlags.Changed))
                changeTypes |= ChangeTypes.Changed | ChangeTypes.CheckedOut | ChangeTypes.Replaced;

            return changeTypes;
        }

        /// <summary>
        /// Keeps a change whose type intersects the requested types and that also meets one of four
        /// rules. Its path is an input path. It is moved and its old path's parent is an input
        /// path. It is deleted and its parent is an input path. Or recursion is on and an input
        /// path contains it. The parent rules catch files missing from disk, which
        /// ExtractFilesInDirectory cannot list.
        /// </summary>
        static List<ChangeInfo> GetChangesToUndo(
            ICmdNotifier notifier, UndoCmdImpl.UndoOptions options, List<string> inputPaths)
        {
            List<ChangeInfo> changesToUndo = new List<ChangeInfo>();

            MovedMatchingOptions movedOptions = new MovedMatchingOptions();
            movedOptions.AllowedChangesPerUnit = 0.2;

            ChangeTypes changeTypes = GetChangeTypes(options);

            IList<ChangeInfo> changesFromWorkspace = GetWorkspaceChanges(
                notifier, options.wkInfo, GetWksStatusOptions(options),
                movedOptions, inputPaths);

            // Lookups here use the same path comparer as RemoveRedundantPaths, so paths that
            // differ only in the way that comparer ignores still match.
            Dictionary<string, bool> indexedPaths = GetIndexedPaths(inputPaths);

            foreach (ChangeInfo changeFromWorkspace in changesFromWorkspace)
            {
                if (!ChangeTypesOperator.ContainsAny(
                    changeFromWorkspace.ChangeTypes, changeTypes))
                    continue;

                if (indexedPaths.ContainsKey(changeFromWorkspace.Path))
                {
                    AddChange(changesToUndo, changeFromWorkspace, options.OnlyUnchanged);
                    continue;
                }

                if (ChangeTypesOperator.ContainsAny(changeFromWorkspace.ChangeTypes,
                        ChangeTypes.LocallyMoved | ChangeTypes.Moved) &&
                    indexedPaths.ContainsKey(Path.GetDirectoryName(changeFromWorkspace.OldPath)))
                {
                    AddChange(changesToUndo, changeFromWorkspace, options.OnlyUnchanged);
                    continue;
                }

                if (ChangeTypesOperator.ContainsAny(changeFromWorkspace.ChangeTypes,
                        ChangeTypes.Deleted | ChangeTypes.LocallyDeleted) &&
                    indexedPaths.ContainsKey(Path.GetDirectoryName(changeFromWorkspace.Path)))
                {
                    AddChange(changesToUndo, changeFromWorkspace, options.OnlyUnchanged);
                    continue;
                }

                // Without recursion, only the exact-path and parent rules above can select a
                // change.
                if (!options.IsRecursive)
                    continue;

                foreach (string inputPath in inputPaths)
                {
                    if (!PathHelper.IsContainedOn(changeFromWorkspace.Path, inputPath))
                        continue;

                    AddChange(changesToUndo, changeFromWorkspace, options.OnlyUnchanged);
                    // The break stops a change from being added once for every input path that
                    // contains it.
                    break;
                }
            }

            return changesToUndo;
        }

        /// <summary>
        /// With --unchanged, keeps only changes for which ChangedFileChecker.IsChanged reports no
        /// difference. Otherwise every change is added.
        /// </summary>
        static void AddChange(List<ChangeInfo> changes,
            ChangeInfo change,
            bool bOnlyUnchanged)
        {
            if (!bOnlyUnchanged)
            {
                changes.Add(change);
                return;
            }

            if (ChangedFileChecker.IsChanged(change.WkLocalInfo, change.Path, true))
                return;

            changes.Add(change);
        }

        /// <summary>
        /// Runs a workspace status query of unlimited depth rooted at GetPathToGetChanges. The
        /// client-wide CheckFileContentForChanged setting is switched off for the duration of the
        /// call. The finally restores the earlier value even if GetChanges throws.
        /// </summary>
        static IList<ChangeInfo> GetWorkspaceChanges(
            ICmdNotifier cmdNotifier,
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions statusOptions,
            MovedMatchingOptions movedOptions,
            List<string> paths)
        {
            WorkspaceStatusCmdImpl statusOperation = new WorkspaceStatusCmdImpl(cmdNotifier);

            bool wasChecking = ClientConfig.Get().GetClientConfigData()
                .GetCheckFileContentForChanged();

            try
            {
                ClientConfig.Get().GetClientConfigData().SetCheckFileContentForChanged(false);

                WorkspaceStatusResult result = statusOperation.GetChanges(
                    wkInfo,
                    GetPathToGetChanges(statusOptions, wkInfo, paths),
                    statusOptions, movedOptions, SearchChanges.RecursionDepth.Infinity);

                return result.Changes;
            }
            finally
            {
                ClientConfig.Get().GetClientConfigData().SetCheckFileContentForChanged(wasChecking);
            }
        }

        /// <summary>
        /// Move searches pair an old path with a new one that can be anywhere in the workspace, so
        /// they scan from the root. Example: --moved, --deleted, --changed or --unchanged all
        /// include one of these options. Only --added alone or --checkedout scans from the common
        /// root of the input paths.
        /// </summary>
        static string GetPathToGetChanges(
            WorkspaceStatusOptions options,
            WorkspaceInfo wkInfo,
            List<string> inputPaths)
        {
            WorkspaceStatusOptions mustCheckAllTree =
                WorkspaceStatusOptions.FindMoved |
                WorkspaceStatusOptions.CalculateLocalMoves;

            if ((options & mustCheckAllTree) != 0)
                return wkInfo.ClientPath;

            return PathHelper.GetRootFolderFromFileList(inputPaths);
        }

        /// <summary>
        /// Builds a lookup set of the input paths using the path comparer. Add throws
        /// ArgumentException if two inputs are equal under that comparer.
        /// </summary>
        static Dictionary<string, bool> GetIndexedPaths(List<string> inputPaths)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>(
                PathHelper.GetPathComparer());

            foreach (string path in inputPaths)
            {
                result.Add(path, true);
            }

            return result;
        }

        /// <summary>
        /// When recursive, items and directories are returned as they are, because GetChangesToUndo
        /// matches directory contents by containment. Otherwise each directory is replaced by its
        /// direct files followed by the directory itself. Example: directory "a" holding x.txt and
        /// sub/ yields a/x.txt and a.
        /// </summary>
        static List<string> ExtractPaths(
            UndoCmdImpl.UndoOptions options,
            FsReader reader)
        {
            List<string> paths = new List<string>();

            if (options.IsRecursive)
            {
                paths.AddRange(options.Items);
                paths.AddRange(options.Directories);
                return paths;
            }

            foreach (string path in options.Items)
                paths.Add(path);

            foreach (string directory in options.Directories)
            {
                ExtractFilesInDirectory(reader, directory, paths);
                paths.Add(directory);
            }

            return paths;
        }

        /// <summary>
        /// Lists one level only: subdirectories are skipped, and files are added under the given
        /// directory path.
        /// </summary>
        static void ExtractFilesInDirectory(
            FsReader reader,
            string directory,
            List<string> paths)
        {
            IList<FsNode> directoryNodes = reader.GetNodes(directory);

            foreach (FsNode directoryNode in directoryNodes)
            {
                if (directoryNode.IsDir)
                {
                    continue;
                }

                paths.Add(Path.Combine(directory, directoryNode.Name));
            }
        }

        /// <summary>
        /// With no changes, it returns true without locking anything. Otherwise it locks the
        /// workspace and swaps in a WorkingWithoutBranchResolver. Inside a transaction it applies
        /// the local changes, undoes checkouts and commits; any exception rolls back and is
        /// rethrown. It then restores the resolver, optionally updates the workspace, and always
        /// unlocks.
        /// </summary>
        static bool Undo(
            ICmdNotifier notifier,
            UndoCmdImpl.UndoOptions options,
            List<ChangeInfo> changes)
        {
            if (changes.Count == 0)
                return true;

            ITransactionManager transactionManager =
                Codice.CM.WorkspaceServer.TransactionManager.Get();

            transactionManager.LockWorkspace(
                options.wkInfo,
                LockingOperationType.Undo);

            try
            {
                // The returned resolver is handed back to RestoreCustomWorkingBranchResolver in
                // the finally, whether the transaction commits, rolls back or throws.
                IWorkingBranchIdResolver workingBranchResolver =
                    Codice.CM.WorkspaceServer.WorkingBranchResolverProvider.
                        SetCustomWorkingBranchResolver(
                            options.wkInfo,
                            new WorkingWithoutBranchResolver());

                try
                {
                    transactionManager.CreateMainWorkspaceTransaction(
                        options.wkInfo,
                        LockingOperationType.Undo);

                    try
                    {
                        LocalChangesApplierResult applierResult =
                            ApplyLocalChanges(options.wkInfo, options.Flags, changes);

                        // A null applier result rolls back the transaction but still counts as
                        // success.
                        if (applierResult == null)
                        {
                            transactionManager.RollbackMainWorkspaceTransaction(options.wkInfo);
                            return true;
                        }

                        UndoCheckouts(notifier, options,
                            applierResult.PendingChangesPaths, applierResult.SkippedLocks);

                        transactionManager.CommitMainWorkspaceTransaction(options.wkInfo);
                    }
                    catch
                    {
                        transactionManager.RollbackMainWorkspaceTransaction(options.wkInfo);
                        throw;
                    }
                }
                finally
                {
                    Codice.CM.WorkspaceServer.WorkingBranchResolverProvider.
                        RestoreCustomWorkingBranchResolver(options.wkInfo, workingBranchResolver);
                }

                // Runs after the transaction has committed and the resolver has been restored, but
                // while the lock is still held.
                if (options.HandleDeletedChangeset)
                {
                    if (!UndoCheckoutCmdImpl.IsAllowedUpdateOnDeletedObject(
                        options.wkInfo, options.IsMachineReadable))
                    {
                        // Skipping the update still returns true; the message is suppressed under
                        // --silent.
                        if (!options.IsSilent)
                            notifier.NotifyError(BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.UpdateDeletedSelectorObjectSkipped));

                        return true;
                    }

                    return UpdateWorkspace(options, notifier);
                }

                return true;
            }
            finally
            {
                transactionManager.UnlockWorkspace(options.wkInfo);
            }
        }

        /// <summary>
        /// Updates the whole workspace from its root. Silent mode passes UpdateFlags.MergeCmd. It
        /// returns true when the update result has no errors.
        /// </summary>
        static bool UpdateWorkspace(
            UndoCmdImpl.UndoOptions options,
            ICmdNotifier notifier)
        {
            UpdateFlags updateFlags = options.IsSilent
                ? UpdateFlags.MergeCmd : UpdateFlags.None;

            UpdateLauncher launcher =
                new UpdateLauncher(options.wkInfo, updateFlags, notifier);

            IUpdateResult updateResult = launcher.Launch(options.wkInfo.ClientPath);

            return !updateResult.HasErrors();
        }

        /// <summary>
        /// Undoes checkouts for the pending-change paths that the applier reported and forwards its
        /// skipped locks. Each option that is on adds its modifier, for example recursion adds
        /// Recurse.
        /// </summary>
        static void UndoCheckouts(ICmdNotifier notifier,
            UndoCmdImpl.UndoOptions options,
            List<string> itemsToUndoCheckout,
            List<string> skippedLocks)
        {
            if (itemsToUndoCheckout.Count == 0)
                return;

            UndoCheckoutModifiers modifiers = options.IsSilent ?
                UndoCheckoutModifiers.IsExternalCall :
                UndoCheckoutModifiers.None;

            if (options.IsRecursive)
                modifiers |= UndoCheckoutModifiers.Recurse;

            if (options.Symlink)
                modifiers |= UndoCheckoutModifiers.ProcessSymlinks;

            if (options.HandleDeletedChangeset)
                modifiers |= UndoCheckoutModifiers.HandleDeletedChangesets;

            UndoCheckoutCmdImpl undoCheckoutImpl = new UndoCheckoutCmdImpl(
                options.wkInfo, notifier, null);

            undoCheckoutImpl.UndoCheckout(
                itemsToUndoCheckout, skippedLocks, modifiers);
        }

        /// <summary>
        /// Chooses which status searches to run. --checkedout and --unchanged each return a fixed
        /// set; otherwise the set is the union over the undo flags. Changed also searches for
        /// added, deleted, moved, copied and replaced changes, which GetChangeTypes later filters
        /// by type. Example: Flags Deleted gives
        /// FindDeleted|FindLocallyDeleted|CalculateLocalMoves.
        /// </summary>
        static WorkspaceStatusOptions GetWksStatusOptions(UndoCmdImpl.UndoOptions options)
        {
            if (options.OnlyCheckedOut)
                return WorkspaceStatusOptions.FindCheckouts;

            if (options.OnlyUnchanged)
            {
                return WorkspaceStatusOptions.FindChanged |
                    WorkspaceStatusOptions.FindCheckouts |
                    WorkspaceStatusOptions.FindAdded |
                    WorkspaceStatusOptions.FindDeleted |
                    WorkspaceStatusOptions.FindMoved |
                    WorkspaceStatusOptions.FindCopied |
                    WorkspaceStatusOptions.FindReplaced;
            }

            WorkspaceStatusOptions statusOptions = WorkspaceStatusOptions.None;

            if (IsFlagSet(options.Flags, UndoFlags.Added))
            {
                statusOptions |= WorkspaceStatusOptions.FindAdded |
                    WorkspaceStatusOptions.FindCopied;
            }

            if (IsFlagSet(options.Flags, UndoFlags.Changed))
            {
                statusOptions |= WorkspaceStatusOptions.FindChanged |
                    WorkspaceStatusOptions.FindCheckouts |
                    WorkspaceStatusOptions.FindAdded |
                    WorkspaceStatusOptions.FindDeleted |
                    WorkspaceStatusOptions.FindMoved |
                    WorkspaceStatusOptions.FindCopied |
                    WorkspaceStatusOptions.FindReplaced;
            }

            if (IsFlagSet(options.Flags, UndoFlags.Deleted))
            {
                statusOptions |= WorkspaceStatusOptions.FindDeleted |
                    WorkspaceStatusOptions.FindLocallyDeleted |
                    WorkspaceStatusOptions.CalculateLocalMoves;
            }

            if (IsFlagSet(options.Flags, UndoFlags.Moved))
            {
                statusOptions |= WorkspaceStatusOptions.FindMoved |
                    WorkspaceStatusOptions.CalculateLocalMoves;
            }

            return statusOptions;
        }

        /// <summary>
        /// An empty list yields a new, empty result rather than null. Otherwise a
        /// LocalChangesApplier in undo mode applies only the types returned by GetTypesToApply.
        /// </summary>
        static LocalChangesApplierResult ApplyLocalChanges(
            WorkspaceInfo wkInfo,
            UndoFlags flags,
            List<ChangeInfo> changes)
        {
            if (changes.Count == 0)
                return new LocalChangesApplierResult();

            LocalChangesApplier<ChangeInfo> undoLocalChangesApplier =
                new LocalChangesApplier<ChangeInfo>(
                    wkInfo,
                    LocalChangesApplierMode.TmChangesToUndo,
                    new ChangeInfoConverter(),
                    new ChangeInfoUpdater());

            return undoLocalChangesApplier.ApplyLocalChanges(
                changes, GetTypesToApply(flags), true);
        }

        /// <summary>
        /// Added has no entry here, so Flags Added alone gives None. Flags All gives
        /// Changed|LocallyDeleted|LocallyMoved.
        /// </summary>
        static ChangeTypes GetTypesToApply(UndoFlags flags)
        {
            ChangeTypes result = ChangeTypes.None;

            if (IsFlagSet(flags, UndoFlags.Changed))
                result |= ChangeTypes.Changed;

            if (IsFlagSet(flags, UndoFlags.Deleted))
                result |= ChangeTypes.LocallyDeleted;

            if (IsFlagSet(flags, UndoFlags.Moved))
                result |= ChangeTypes.LocallyMoved;

            return result;
        }

        /// <summary>
        /// True only when every bit of flagToCheck is set, so checking for None is true for any
        /// flags.
        /// </summary>
        static bool IsFlagSet(UndoFlags flags,
            UndoFlags flagToCheck)
        {
            return (flags & flagToCheck) == flagToCheck;
        }

        /// <summary>
        /// Mutable option set filled by GetUndoOptions and possibly overwritten by
        /// SetOptionsForDeletedChangeset. Items and Directories stay null until GetUndoPaths
        /// assigns them.
        /// </summary>
        public class UndoOptions
        {
            public List<string> Items;
            public List<string> Directories;
            public bool Symlink;
            /// <summary>
            /// True only when path resolution found something to process recursively, not merely
            /// because -r was given.
            /// </summary>
            public bool IsRecursive;
            public bool OnlyCheckedOut;
            public bool OnlyUnchanged;
            public bool DirOnly;
            /// <summary>
            /// Set only by SetOptionsForDeletedChangeset. It makes Undo update the workspace
            /// afterwards and adds HandleDeletedChangesets to the undo-checkout modifiers.
            /// </summary>
            public bool HandleDeletedChangeset;
            public UndoFlags Flags;
            public bool IsSilent;
            public bool IsMachineReadable;
            public string StartLineSeparator;
            public string EndLineSeparator;
            public string FieldSeparator;
            public bool GetPaths;

            /// <summary>
            /// Chosen from the first resolved path, or from the current workspace when no path is
            /// given.
            /// </summary>
            public WorkspaceInfo wkInfo;
        }
    }
}
