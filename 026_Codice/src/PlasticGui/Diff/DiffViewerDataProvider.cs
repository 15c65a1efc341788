/*
 * Builds DiffViewerData for one diff entry, taking the entry from one of three caches chosen by
 * the input: history revisions, a mount plus client Difference, or ChangeInfo pairs. The core
 * GetDiffViewerInfo(entry, bool) always computes a file diff first. It then switches to purged
 * content, single-side content, xlink info or a directory listing, or flags the file as binary,
 * depending on the entry. File data and symbolic names come from DiffViewManager. Clear empties
 * the three caches and the manager together, and the constructor attaches a file type checker to
 * the client-diff cache through a modal waiter.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;
using PlasticGui.Diff.Annotate;

namespace PlasticGui.Diff
{
    public class DiffViewerDataProvider : IDiffViewerDataProvider
    {
        /// <summary>
        /// Delegates to the manager, so it reflects whatever downloader the manager holds at the
        /// time of the call.
        /// </summary>
        public IBigFileDownloader BigFileDownloader { get { return mDiffViewManager.BigFileDownloader; } }

        /// <summary>
        /// wkInfo may be null, in which case the client-diff cache gets a null client path.
        /// CreateFileTypeChecker runs last because its completion delegate needs
        /// mDiffViewEntryClientDiffCache to be assigned.
        /// </summary>
        public DiffViewerDataProvider(WorkspaceInfo wkInfo,
            DiffViewManager diffViewManager,
            BranchResolver brResolver,
            IPreviewGeneratorFactory previewGeneratorFactory)
        {
            mDiffViewEntryChangeInfoCache = new DiffViewEntryChangeInfoCache(brResolver);

            mDiffViewEntryClientDiffCache = new DiffViewEntryClientDiffCache(
                brResolver,
                wkInfo != null ? wkInfo.ClientPath : null);

            mDiffViewEntryHistoryRevisionCache = new DiffViewEntryHistoryRevisionCache(brResolver);

            mDiffViewManager = diffViewManager;
            mPreviewGeneratorFactory = previewGeneratorFactory;

            CreateFileTypeChecker(wkInfo);
        }

        /// <summary>
        /// Entries from history revisions are never treated as moved-and-changed.
        /// </summary>
        public DiffViewerData GetDiffViewerInfo(
            HistoryRevision leftRevision,
            HistoryRevision rightRevision,
            RepositorySpec repSpec,
            string cmPath,
            long itemId)
        {
            return GetDiffViewerInfo(
                mDiffViewEntryHistoryRevisionCache.GetDiffViewEntry(
                    leftRevision, rightRevision, repSpec, cmPath, itemId),
                false);
        }

        /// <summary>
        /// The moved-changed flag comes from the Difference itself through
        /// Plastic.API.IsMovedChangedDifference.
        /// </summary>
        public DiffViewerData GetDiffViewerInfo(
            MountPoint mount,
            Difference diff)
        {
            return GetDiffViewerInfo(
                GetCachedDiffViewEntry(mount, diff),
                Plastic.API.IsMovedChangedDifference(diff));
        }

        /// <summary>
        /// The entry counts as moved-and-changed exactly when a changedForMoved ChangeInfo is
        /// supplied.
        /// </summary>
        public DiffViewerData GetDiffViewerInfo(
            ChangeInfo changeInfo,
            ChangeInfo changedForMoved)
        {
            return GetDiffViewerInfo(
                mDiffViewEntryChangeInfoCache.GetDiffViewEntry(
                    changeInfo, changedForMoved),
                !(changedForMoved == null));
        }

        /// <summary>
        /// Exposes the client-diff cache lookup directly, without building any viewer data.
        /// </summary>
        public DiffViewEntry GetCachedDiffViewEntry(
            MountPoint mount,
            Difference diff)
        {
            return mDiffViewEntryClientDiffCache.GetDiffViewEntry(
                mount,
                diff);
        }

        public void Clear()
        {
            mDiffViewEntryChangeInfoCache.Clear();
            mDiffViewEntryClientDiffCache.Clear();
            mDiffViewEntryHistoryRevisionCache.Clear();

            mDiffViewManager.Clear();
        }

        /// <summary>
        /// Gives the diff list to the same client-diff cache that GetCachedDiffViewEntry reads
        /// from.
        /// </summary>
        public void SetClientDiffs(
            List<ClientDiff> diffs)
        {
            mDiffViewEntryClientDiffCache.SetClientDiffs(diffs);
        }

        /// <summary>
        /// Order matters. Null gives null, and GetFileDiff runs before any other check, even though
        /// its result is discarded on the purged, single-side and directory paths. A purge on
        /// either side wins over every later case.
        /// </summary>
        public DiffViewerData GetDiffViewerInfo(
            DiffViewEntry entry,
            bool bIsMovedChanged)
        {
            if (entry == null)
                return null;

            DiffViewerData result = GetFileDiff(
                entry, bIsMovedChanged);

            if (result.Left.IsPurged || result.Right.IsPurged)
                return GetPurgedContent(entry);

            // A missing left revision or a missing right spec means only one side can be shown, so
            // a single-side view is returned instead of a diff; xlink-changed entries are handled
            // before the generic content path.
            if (entry.Left.Revision == null || entry.Right.RevSpec == null)
            {
                if (entry.IsXlinkChangedEntry())
                    return DiffViewReviewDiffInfoFactory.GetXlinkDiffInfo(entry, mDiffViewManager);

                return GetContent(entry);
            }

            // The directory case is decided from the left side's data type only.
            if (entry.Left.DataType == EnumRevisionType.enDirectory)
                return GetDirectoryDiff(entry);

            // Text files, symlinks and any extension the preview factory can render keep the
            // computed diff unchanged.
            if (entry.Left.DataType == EnumRevisionType.enTextFile
                || entry.Left.DataType == EnumRevisionType.enSymLink
                || SupportedImageDiffFormats.IsSupportedExtension(
                    result.Extension, mPreviewGeneratorFactory))
            {
                return result;
            }

            // Any other type is flagged as binary, and its message replaces the one set by
            // GetFileDiff, so a file-protection message is lost here.
            result.IsBinaryDiff = true;
            result.Message = PlasticLocalization.GetString(PlasticLocalization.Name.CantShowBinaryDiff);
            return result;
        }

        /// <summary>
        /// The first delegate builds the checker and the second runs after it. If construction
        /// threw, the exception is displayed and this method attaches no checker; otherwise the new
        /// checker is handed to the client-diff cache.
        /// </summary>
        void CreateFileTypeChecker(WorkspaceInfo wkInfo)
        {
            FileTypeChecker fileTypeChecker = null;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter(10);
            waiter.Execute(
                delegate
                {
                    fileTypeChecker = new FileTypeChecker(
                        GlobalConfig.Instance, wkInfo, true);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mDiffViewEntryClientDiffCache.SetFileTypeChecker(fileTypeChecker);
                });
        }

        /// <summary>
        /// Xlink data is checked first. Otherwise the data type comes from the left side when it
        /// has a revision, else from the right. A binary file the preview factory cannot render
        /// still returns its content, only with the can't-show message added.
        /// </summary>
        DiffViewerData GetContent(DiffViewEntry entry)
        {
            if (entry.Right is CodeReviewXlinkData
                || entry.Left is CodeReviewXlinkData)
            {
                return GetXlinkContent(entry);
            }

            EnumRevisionType dataType = entry.Left.Revision != null
                ? entry.Left.DataType
                : entry.Right.DataType;

            if (dataType == EnumRevisionType.enDirectory)
            {
                return GetDirectoryContent(entry);
            }

            DiffViewerData result = GetFileContent(entry);

            if (dataType == EnumRevisionType.enBinaryFile &&
                !SupportedImageDiffFormats.IsSupportedExtension(
                    result.Extension, mPreviewGeneratorFactory))
            {
                result.Message = PlasticLocalization.GetString(
                    PlasticLocalization.Name.CantShowBinaryContent);
            }

            return result;
        }

        /// <summary>
        /// Fills a single side, the left slot of DiffViewerData, using the left revision's data
        /// when it exists, else the right's. As a side effect it sets entry.Right.bEditable.
        /// </summary>
        DiffViewerData GetFileContent(DiffViewEntry entry)
        {
            EntryData data = new EntryData();

            string pathForEdition;
            entry.Right.bEditable = mDiffViewManager.IsEditableEntry(entry, out pathForEdition);

            if (entry.Left.Revision != null)
            {
                data.File = mDiffViewManager.GetLeftRevisionData(entry);
                data.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Left, entry.Path);
                data.Encoding = BaseServices.CalcFileEncoding(
                    data.File, GetDefaultEncoding());
            }
            else
            {
                data.File = mDiffViewManager.GetRightRevisionData(entry);
                data.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Right, entry.Path);
                data.Encoding = BaseServices.CalcFileEncoding(
                    data.File, GetDefaultEncoding());
            }

            DiffViewerData result = new DiffViewerData(data, null);
            result.Extension = Path.GetExtension(entry.Path);

            // When editable, the manager's edit path is used, falling back to the fetched file
            // path in the left slot.
            if (entry.Right.bEditable)
            {
                result.PathForEdition = pathForEdition ?? result.Left.File;
            }

            return result;
        }

        /// <summary>
        /// Builds both sides but skips fetching data for any purged side, whose File stays null.
        /// IsFirstRevision is true when the right revision's ParentId is -1, so
        /// entry.Right.Revision must be non-null here.
        /// </summary>
        DiffViewerData GetPurgedContent(DiffViewEntry entry)
        {
            EntryData leftData = new EntryData();
            EntryData rightData = new EntryData();

            string pathForEdition;
            entry.Right.bEditable = mDiffViewManager.IsEditableEntry(entry, out pathForEdition);

            leftData.File = entry.Left.bIsPurged ? null :
                mDiffViewManager.GetLeftRevisionData(entry);
            leftData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Left, entry.Path);
            leftData.Encoding = BaseServices.CalcFileEncoding(
                leftData.File, GetDefaultEncoding());
            leftData.IsPurged = entry.Left.bIsPurged;

            rightData.File = entry.Right.bIsPurged ? null :
                    mDiffViewManager.GetRightRevisionData(entry);
            rightData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Right, entry.Path);
            rightData.Encoding = BaseServices.CalcFileEncoding(
                rightData.File, GetDefaultEncoding());
            rightData.IsPurged = entry.Right.bIsPurged;
            rightData.IsFirstRevision = entry.Right.Revision.ParentId == -1;

            DiffViewerData result = new DiffViewerData(leftData, rightData);

            result.Extension = Path.GetExtension(entry.Path);

            if (entry.Right.bEditable)
                result.PathForEdition = pathForEdition ?? result.Left.File;

            return result;
        }

        /// <summary>
        /// With both revisions, returns two listings. With only one, its listing goes in the left
        /// slot and the right slot is null, taken from the left revision when present, else from
        /// the right.
        /// </summary>
        DiffViewerData GetDirectoryContent(DiffViewEntry entry)
        {
            EntryData leftData = new EntryData();

            if (entry.Left.Revision != null && entry.Right.Revision != null)
            {
                leftData.Content = GenerateDirectoryContent(
                    mDiffViewManager.GetChildren(
                        entry.Left.RepositorySpec, entry.Left.Revision));
                leftData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Left, entry.Path);

                EntryData rightData = new EntryData();
                rightData.Content = GenerateDirectoryContent(
                    mDiffViewManager.GetChildren(
                        entry.Right.RepositorySpec, entry.Right.Revision));
                rightData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Right, entry.Path);

                return new DiffViewerData(leftData, rightData);
            }

            if (entry.Left.Revision != null)
            {
                leftData.Content = GenerateDirectoryContent(
                    mDiffViewManager.GetChildren(
                        entry.Left.RepositorySpec, entry.Left.Revision));
                leftData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Left, entry.Path);

                return new DiffViewerData(leftData, null);
            }

            leftData.Content = GenerateDirectoryContent(
                    mDiffViewManager.GetChildren(
                        entry.Right.RepositorySpec, entry.Right.Revision));
            leftData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Right, entry.Path);

            return new DiffViewerData(leftData, null);
        }

        /// <summary>
        /// Only one xlink side is shown, always in the left slot, and the left side is preferred.
        /// The else branch relies on GetContent having already checked that one of the sides is
        /// xlink data.
        /// </summary>
        DiffViewerData GetXlinkContent(DiffViewEntry entry)
        {
            EntryData leftData = new EntryData();

            CodeReviewXlinkData leftXlinkData = entry.Left as CodeReviewXlinkData;
            if (leftXlinkData != null)
            {
                leftData.Content = leftXlinkData.XlinkData;
                leftData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Left, entry.Path);

                return new DiffViewerData(leftData, null);
            }
            else
            {
                CodeReviewXlinkData rightXlinkData = entry.Right as CodeReviewXlinkData;
                leftData.Content = rightXlinkData.XlinkData;
                leftData.SymbolicName = mDiffViewManager.GetSymbolicRevInfo(entry.Right, entry.Path);

                return new DiffViewerData(leftData, null);
            }
        }

        /// <summary>
        /// Builds the diff through the factory with the configured default encoding. The
        /// file-protection message is appended here, and the cloud organization is resolved only
        /// when the delegate is invoked, from the captured entry's RepSpec.
        /// </summary>
        DiffViewerData GetFileDiff(
            DiffViewEntry entry,
            bool bIsMovedChanged)
        {
            DiffViewerData result = DiffViewReviewDiffInfoFactory.GetFileDiffInfo(
                entry,
                mDiffViewManager,
                GetDefaultEncoding());

            result.Message = PlasticDiffMessageBuilder.AppendFsProtectionMessage(
                result, entry, bIsMovedChanged);

            result.GetCloudOrganization =
                () => Codice.Client.Common.EventTracking.GetCloudOrganization.FromRepSpec(entry.RepSpec);

            return result;
        }

        /// <summary>
        /// The directory listing is returned as is unless the two sides' protections differ; in
        /// that case a message showing both values as Unix permission strings is added.
        /// </summary>
        DiffViewerData GetDirectoryDiff(DiffViewEntry entry)
        {
            DiffViewerData result = GetDirectoryContent(entry);

            if (entry.Left.FsProtection == entry.Right.FsProtection)
                return result;

            result.Message = string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.FsProtectionDifferences),
                FSProtectionConverter.GetUnixPermissionsString(entry.Left.FsProtection),
                FSProtectionConverter.GetUnixPermissionsString(entry.Right.FsProtection));

            return result;
        }

        /// <summary>
        /// Reads the encoding from the GUI configuration on every call, so a configuration change
        /// applies to the next diff.
        /// </summary>
        System.Text.Encoding GetDefaultEncoding()
        {
            return EncodingManager.GetEncodingFromType(
                PlasticGuiConfig.Get().Configuration.Encoding);
        }

        /// <summary>
        /// Sorts a copy of the children by the directory-then-name comparer, then writes a header
        /// row and one row per child. Permissions and type are left-aligned columns; the name is
        /// last, unpadded, and ends each line. Column width is the larger of the constant and the
        /// localized header length. For example, an 11-character permissions header gives width 14
        /// and the format "{0,-14}", while a 16-character header would widen the column to 16.
        /// </summary>
        string GenerateDirectoryContent(ChildItem[] children)
        {
            List<ChildItem> childrenOrderedByDirAndByName = new List<ChildItem>(children);

            childrenOrderedByDirAndByName.Sort(new ChildItemByDirAndByNameComparer());

            string permissions = PlasticLocalization.GetString(
                PlasticLocalization.Name.PermissionsColumn);
            string type = PlasticLocalization.GetString(
                PlasticLocalization.Name.TypeColumn);
            string name = PlasticLocalization.GetString(
                PlasticLocalization.Name.NameColumn);

            int permissionsLength = Math.Max(PERMISSIONS_LENGTH, permissions.Length);
            int typeLength = Math.Max(TYPE_LENGTH, type.Length);

            string permissionsFormat = "{0,-" + permissionsLength.ToString() + "}";
            string typeFormat = "{0,-" + typeLength.ToString() + "}";

            System.Text.StringBuilder content = new System.Text.StringBuilder();
            content.Append(string.Format(
                permissionsFormat,
                permissions));
            content.Append(string.Format(
                typeFormat,
                type));
            content.AppendLine(name);

            foreach (ChildItem orderedItem in childrenOrderedByDirAndByName)
            {
                content.Append(string.Format(
                    permissionsFormat,
                    FSProtectionConverter.GetUnixPermissionsString(orderedItem.ItemFSProtection)));
                content.Append(string.Format(
                    typeFormat,
                    orderedItem.IsDirectory ? DIR_TAG : FILE_TAG));
                content.AppendLine(orderedItem.Name);
            }

            return content.ToString();
        }

        DiffViewEntryChangeInfoCache mDiffViewEntryChangeInfoCache;
        DiffViewEntryClientDiffCache mDiffViewEntryClientDiffCache;
        DiffViewEntryHistoryRevisionCache mDiffViewEntryHistoryRevisionCache;

        DiffViewManager mDiffViewManager;
        readonly IPreviewGeneratorFactory mPreviewGeneratorFactory;

        /// <summary>
        /// Minimum widths for the permissions and type columns; a longer localized header widens
        /// its column.
        /// </summary>
        const int PERMISSIONS_LENGTH = 14;
        const int TYPE_LENGTH = 10;
        const string DIR_TAG = "<DIR>";
        const string FILE_TAG = "<FILE>";
    }
}
