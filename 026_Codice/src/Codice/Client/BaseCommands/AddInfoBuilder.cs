/*
 * Builds the tree of AddInfo entries describing items to add. Each requested path becomes an
 * entry, attached to an already built parent or to a newly built private parent, or made a root;
 * with recursion, directories are expanded from disk. Entries are indexed by path so a parent met
 * earlier in the sorted list can be found, and file revision types are cached per extension. The
 * attribute checker, ignore filter, file reader and private status checker are set through
 * properties and fall back to defaults when unset; the notifier has no default.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// An item counts as private when the workspace tree handler has no tree node for its path.
    /// </summary>
    public class PrivateStatusChecker : IPrivateStatusChecker
    {
        public bool IsPrivate(string path)
        {
            IWorkspaceTreeHandler wktreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            return wktreeHandler.WkGetWorkspaceTreeNode(path) == null;
        }
    }

    public class AddInfoBuilder
    {
        /// <summary>
        /// Returns only root entries; every other entry is reached through its parent. A path
        /// already indexed raises ITEM_EXISTS, and with IgnoreFailed a failing path is recorded and
        /// skipped. Entries built by BuildRecurse are attached to their parent but not indexed.
        /// Null or empty input gives an empty list.
        /// </summary>
        public List<AddInfo> BuildAddInfos(
            List<string> paths, AddOptions options, IList<ItemError> errors)
        {
            List<AddInfo> retList = new List<AddInfo>();
            if (paths == null || paths.Count == 0)
                return retList;

            // Sorts the caller's list in place; a parent present in the list is then indexed
            // before paths that follow it.
            paths.Sort(PathHelper.GetPathSorter());

            Dictionary<string, AddInfo> indexedAdded = new Dictionary<string, AddInfo>(
                PathHelper.GetPathComparer());

            foreach (string path in paths)
            {
                try
                {
                    if (indexedAdded.ContainsKey(path))
                        throw new CmException("ITEM_EXISTS", new object[] { path });

                    AddInfo parentAdd = GetParentAddInfo(path, indexedAdded, retList, options);

                    AddInfo currentAdd = BuildAddInfo(
                        path, parentAdd, indexedAdded, retList, !options.SkipFileTypeContentCheck);

                    if (!options.Recurse ||
                        currentAdd.InitialRevisionType != EnumRevisionType.enDirectory)
                        continue;

                    BuildRecurse(
                        path, currentAdd, options.IgnoreFailed, errors,
                        !options.SkipFileTypeContentCheck);
                }
                catch (Exception ex)
                {
                    if (!options.IgnoreFailed)
                        throw;

                    errors.Add(new ItemError(path, ex));
                    continue;
                }
            }
            return retList;
        }

        /// <summary>
        /// A directory takes precedence over a symlink, which takes precedence over a file; only
        /// files get their revision type from IsBinary.
        /// </summary>
        public AddInfo CreateAddInfo(
            string path, string name, int itemFSProt,
            bool bIsDir, bool bIsSymlink, bool bUseFileTypePredictor)
        {
            AddInfo info = new AddInfo();
            info.Name = name;
            info.ItemFSProtection = itemFSProt;

            if (bIsDir)
            {
                info.ItemType = EnumItemType.enDirectory;
                info.InitialRevisionType = EnumRevisionType.enDirectory;

                return info;
            }

            if (bIsSymlink)
            {
                info.ItemType = EnumItemType.enSymLink;
                info.InitialRevisionType = EnumRevisionType.enSymLink;

                return info;
            }

            info.ItemType = EnumItemType.enFile;
            info.InitialRevisionType = IsBinary(path, bUseFileTypePredictor);

            return info;
        }

        /// <summary>
        /// Finds or creates the parent entry of path. An indexed parent is reused; otherwise, with
        /// AddPrivateParents, private parents are built recursively up the chain until a
        /// non-private ancestor. Example: adding wk\a\b\c.txt with a and b private and wk
        /// controlled gives root wk\a, child b, grandchild c.txt. Null, making path a root, comes
        /// back when the option is off or the parent is not private.
        /// </summary>
        AddInfo GetParentAddInfo(
            string path,
            Dictionary<string, AddInfo> indexedAdded,
            List<AddInfo> addedTrees,
            AddOptions options)
        {
            string parentPath = GetParentPath(path);
            AddInfo addedParent;
            if (indexedAdded.TryGetValue(
                parentPath, out addedParent))
                return addedParent;

            if (!options.AddPrivateParents)
                return null;

            if (!PrivateStatusChecker.IsPrivate(parentPath))
                return null;

            // parent is a private item
            AddInfo parentAdd = GetParentAddInfo(parentPath, indexedAdded, addedTrees, options);

            return BuildAddInfo(
                parentPath, parentAdd, indexedAdded,
                addedTrees, !options.SkipFileTypeContentCheck);
        }

        AddInfo BuildAddInfo(
            string path,
            AddInfo parentAdd,
            Dictionary<string, AddInfo> indexedAdded,
            List<AddInfo> addedTrees, bool bUseFileTypePredictor)
        {
            // Root entries are named with the full path, and children with the file name only.
            bool bIsRootAdd = parentAdd == null;

            bool bIsDir = ItemAttributesChecker.IsDirectory(path);

            AddInfo info = CreateAddInfo(
                path,
                bIsRootAdd ? path : ItemAttributesChecker.GetFileName(path),
                ItemAttributesChecker.GetItemFSProtection(path, bIsDir),
                bIsDir,
                (!bIsDir && ItemAttributesChecker.IsSymlink(path)),
                bUseFileTypePredictor);

            // Only paths not yet indexed reach here: BuildAddInfos checks first and
            // GetParentAddInfo returns indexed parents before building.
            indexedAdded.Add(path, info);

            if (bIsRootAdd)
                addedTrees.Add(info);
            else
                parentAdd.Add(info);

            return info;
        }

        /// <summary>
        /// Adds each non-ignored child found on disk under path to info, descending only into real
        /// directories; symlinked directories count as non-directories and are not followed. A null
        /// node list ends the walk, and a failing child aborts unless bContinueOnError records it.
        /// </summary>
        void BuildRecurse(
            string path,
            AddInfo info,
            bool bContinueOnError,
            IList<ItemError> errors,
            bool bUseFileTypePredictor)
        {
            IList<FsNode> nodes = FsReader.GetNodes(path);
            if (nodes == null)
                return;

            foreach (FsNode node in nodes)
            {
                string childPath = ItemAttributesChecker.PathCombine( path, node.Name );
                try
                {
                    if (IsIgnored(childPath))
                        continue;

                    bool bIsDir = node.IsDir && !node.IsSymlink;

                    AddInfo child = CreateAddInfo(
                        childPath, node.Name,
                        ItemAttributesChecker.GetItemFSProtection(node),
                        bIsDir,
                        node.IsSymlink,
                        bUseFileTypePredictor);

                    info.Add(child);

                    if (!bIsDir)
                        continue;

                    BuildRecurse(
                        childPath, child, bContinueOnError, errors, bUseFileTypePredictor);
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
        /// When a notifier is set, each ignored path is announced with the localized excluded
        /// message.
        /// </summary>
        internal bool IsIgnored(string path)
        {
            bool bIsIgnored = IgnoredFilter.IsIgnored(path);
            if ( bIsIgnored && mCmdNotifier != null )
            {
                mCmdNotifier.NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Excluded), path));
            }
            return bIsIgnored;
        }

        string GetParentPath(string path)
        {
            return PathHelper.GetParentPath(
                path, ItemAttributesChecker.GetDirectorySeparator());
        }

        /// <summary>
        /// The first file with a given extension decides the type for later files with it in this
        /// builder. Example: if a.png is found binary, b.png is binary without a check. Keys
        /// compare case-sensitively, so .PNG and .png are cached apart, and files without an
        /// extension are checked every time.
        /// </summary>
        EnumRevisionType IsBinary(string path, bool bUseFileTypePredictor)
        {
            string extension = Path.GetExtension(path);
            bool bHasExtension = !string.IsNullOrEmpty(extension);

            EnumRevisionType knownRevType;
            if (bHasExtension &&
                mKnownRevisionTypes.TryGetValue(extension, out knownRevType))
                return knownRevType;

            knownRevType = (ItemAttributesChecker.IsBinary(
                path, bUseFileTypePredictor) ?
                    EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile);

            if (bHasExtension)
                mKnownRevisionTypes.Add(extension, knownRevType);

            return knownRevType;
        }

        /// <summary>
        /// When unset, a disk-based checker over the current FsReader with a plain FileTypeChecker
        /// is created on first use.
        /// </summary>
        public ICheckItemAttributes ItemAttributesChecker
        {
            get
            {
                if (mItemAttributesChecker == null)
                {
                    mItemAttributesChecker = new CheckItemAttributesOnDisk(
                        FsReader, new FileTypeChecker(true));
                }
                return mItemAttributesChecker;
            }
            set
            {
                mItemAttributesChecker = value;
            }
        }

        public IIgnoredFilter IgnoredFilter
        {
            get
            {
                if (mIgnoredFilter == null)
                {
                    mIgnoredFilter = new IgnoredFilesFilter(
                        GlobalConfig.Instance,
                        true);
                }
                return mIgnoredFilter;
            }
            set
            {
                mIgnoredFilter = value;
            }
        }

        public IFsReader FsReader
        {
            get
            {
                if (mFsReader == null)
                {
                    mFsReader = new FsReader();
                }
                return mFsReader;
            }
            set
            {
                mFsReader = value;
            }
        }

        public IPrivateStatusChecker PrivateStatusChecker
        {
            get
            {
                if (mPrivateStatusChecker == null)
                {
                    mPrivateStatusChecker = new PrivateStatusChecker();
                }
                return mPrivateStatusChecker;
            }
            set
            {
                mPrivateStatusChecker = value;
            }
        }

        public ICmdNotifier CmdNotifier
        {
            get
            {
                return mCmdNotifier;
            }
            set
            {
                mCmdNotifier = value;
            }
        }

        /// <summary>
        /// Extension-to-revision-type cache filled by IsBinary; it lives as long as the builder.
        /// </summary>
        Dictionary<string, EnumRevisionType> mKnownRevisionTypes =
            new Dictionary<string, EnumRevisionType>();

        protected ICheckItemAttributes mItemAttributesChecker;
        protected IIgnoredFilter mIgnoredFilter;
        protected IFsReader mFsReader;
        protected IPrivateStatusChecker mPrivateStatusChecker;
        protected ICmdNotifier mCmdNotifier = null;
    }
}
