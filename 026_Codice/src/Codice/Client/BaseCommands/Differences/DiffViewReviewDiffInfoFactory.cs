/*
 * Builds the DiffViewerData for one review entry: the extension, protections, symbolic names, the
 * files for each side and their encodings. File data comes from the DiffViewManager. When neither
 * side is big, both revisions are fetched in one call; otherwise each side is handled separately,
 * and a big side is registered with AddBigFileEntry instead of being fetched. For editable entries
 * the right side is marked editable and the path for edits is chosen. Xlink entries take a
 * separate route that asks the manager for xlink data files and reads them as Unicode.
 */
using System.IO;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common.Merge;
using Codice.Client.Common;
using CodiceApp.EventTracking.Plastic;

namespace Codice.Client.BaseCommands.Differences
{
    public static class DiffViewReviewDiffInfoFactory
    {
        public static DiffViewerData GetFileDiffInfo(
            DiffViewEntry entry, DiffViewManager manager,
            Encoding defaultEncoding)
        {
            var info = new DiffViewerData();

            info.Extension = Path.GetExtension(entry.Path);
            info.Left.FsProtection = entry.Left.FsProtection;
            info.Right.FsProtection = entry.Right.FsProtection;

            info.Left.SymbolicName = manager.GetSymbolicRevInfo(
                entry.Left, entry.Path);
            info.Right.SymbolicName = manager.GetSymbolicRevInfo(
                entry.Right, entry.Path);

            FillFiles(
                entry,
                info.Extension,
                manager,
                info);

            // Encodings are computed after FillFiles because they are derived from the files it
            // filled in.
            info.Left.Encoding = BaseServices.CalcFileEncoding(
                info.Left.File, defaultEncoding);
            info.Right.Encoding = BaseServices.CalcFileEncoding(
                info.Right.File, defaultEncoding);

            info.Left.IsPurged = entry.Left.bIsPurged;
            info.Right.IsPurged = entry.Right.bIsPurged;

            // This delegate is deferred: the organization lookup runs only if the viewer calls it,
            // using the entry's RepSpec captured here.
            info.GetCloudOrganization =
                delegate() { return Client.Common.EventTracking.GetCloudOrganization.FromRepSpec(entry.RepSpec); };

            string editPath;

            bool isEditableEntry = manager.IsEditableEntry(entry, out editPath);

            if (!isEditableEntry)
                return info;

            // The symbolic name is recomputed after bEditable is set, so it is taken from the
            // updated right side.
            entry.Right.bEditable = true;
            // When the manager gives no edit path, edits go to the right-side file itself.
            info.PathForEdition = editPath == null ? info.Right.File : editPath;
            info.Right.SymbolicName = manager.GetSymbolicRevInfo(
                entry.Right, entry.Path);

            //it's a plaintextfile with editions while the wk is checking changes
            if (info.PathForEdition == null)
                entry.Right.bEditable = false;

            return info;
        }

        public static DiffViewerData GetXlinkDiffInfo(
            DiffViewEntry entry, DiffViewManager manager)
        {
            var info = new DiffViewerData();

            // These are direct casts, so both sides must be CodeReviewXlinkData or an
            // InvalidCastException is thrown.
            string leftXlinkFile = manager.GetXlinkData((CodeReviewXlinkData)entry.Left);
            string rightXlinkFile = manager.GetXlinkData((CodeReviewXlinkData)entry.Right);

            info.Left.SymbolicName = manager.GetSymbolicRevInfo(entry.Left, entry.Path);
            info.Left.File = leftXlinkFile;
            info.Left.Encoding = System.Text.Encoding.Unicode;

            info.Right.SymbolicName = manager.GetSymbolicRevInfo(entry.Right, entry.Path);
            info.Right.File = rightXlinkFile;
            info.Right.Encoding = System.Text.Encoding.Unicode;

            info.Left.FsProtection = entry.Left.FsProtection;
            info.Right.FsProtection = entry.Right.FsProtection;

            return info;
        }

        static void FillFiles(
            DiffViewEntry entry,
            string extension,
            DiffViewManager manager,
            DiffViewerData info)
        {
            // Example: with a small left and a big right, the left is fetched through
            // GetRevisionData and the right is registered with AddBigFileEntry. When neither side
            // is big, a single GetEntryRevisionsData call fills both files.
            bool isLeftBigFile = manager.IsBigFileEntry(entry.Left, extension);
            bool isRightBigFile = manager.IsBigFileEntry(entry.Right, extension);

            if (!isLeftBigFile && !isRightBigFile)
            {
                manager.GetEntryRevisionsData(
                    entry, out info.Left.File, out info.Right.File);
                return;
            }

            FillFile(
                entry.Left,
                entry.Path,
                isLeftBigFile,
                manager,
                info.Left);

            FillFile(
                entry.Right,
                entry.Path,
                isRightBigFile,
                manager,
                info.Right);
        }

        /// <summary>
        /// A big side is handed to AddBigFileEntry with its repository, revision and path, and its
        /// data is not fetched here. Any other side gets its file from GetRevisionData.
        /// </summary>
        static void FillFile(
            CodeReviewData reviewData,
            string path,
            bool bIsBigFile,
            DiffViewManager manager,
            EntryData entry)
        {
            if (bIsBigFile)
            {
                manager.AddBigFileEntry(
                    entry,
                    reviewData.RepositorySpec,
                    reviewData.Revision,
                    path);

                return;
            }

            entry.File = manager.GetRevisionData(reviewData, path);
        }
    }
}
