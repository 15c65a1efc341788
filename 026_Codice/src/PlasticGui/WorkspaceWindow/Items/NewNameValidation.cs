/*
 * Validates the name typed in a create or rename dialog. It either shows one error through the
 * progress controls or closes the dialog. The checks run in order: the name must differ from the
 * old one, must not be null or empty, and must not already exist on disk under the parent path.
 * The disk check goes through ICheckExists, which callers can replace, and the default
 * implementation queries the file system. NewNameUserInfo picks the dialog title.
 */
using System.IO;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class NewNameValidation
    {
        public static void AsyncValidation(
            NewNameData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            // Uses the file-system checker by default.
            AsyncValidation(data, dialog, progressControls, new CheckExists());
        }

        public static void AsyncValidation(
            NewNameData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls,
            ICheckExists checkExists)
        {
            // This check comes first, so when both names are null the error asks for a different
            // name rather than reporting an empty one.
            if (data.NewName == data.OldName)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProvideDifferentItemName));
                return;
            }

            if (string.IsNullOrEmpty(data.NewName))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ItemNameEmpty));
                return;
            }

            // The disk check runs only when PathHelper.IsCaseInsensitiveFsSameName does not report
            // the two names as the same. The first error found is shown and validation stops.
            if (!PathHelper.IsCaseInsensitiveFsSameName(data.OldName, data.NewName) &&
                IsOnDisk(Path.Combine(data.ParentPath, data.NewName), checkExists))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ItemExists, data.NewName));
                return;
            }

            dialog.CloseDialog();
        }

        /// <summary>
        /// An existing directory or an existing file with that name both count as taken.
        /// </summary>
        static bool IsOnDisk(string path, ICheckExists checkExists)
        {
            return checkExists.Directory(path) || checkExists.File(path);
        }

        class CheckExists : ICheckExists
        {
            bool ICheckExists.Directory(string path)
            {
                return Directory.Exists(path);
            }

            bool ICheckExists.File(string path)
            {
                return File.Exists(path);
            }
        }

        public interface ICheckExists
        {
            bool Directory(string path);
            bool File(string path);
        }
    }

    public static class NewNameUserInfo
    {
        /// <summary>
        /// There are four possible titles: rename-directory, rename-file, new-folder and new-file,
        /// chosen by the two flags.
        /// </summary>
        public static PlasticLocalization.Name GetTitle(
            bool bIsCreation, bool bIsDirectory)
        {
            if (!bIsCreation)
            {
                return bIsDirectory ?
                        PlasticLocalization.Name.WorkspaceMenu_Rename_Directory:
                        PlasticLocalization.Name.WorkspaceMenu_Rename_File;
            }

            return bIsDirectory ?
                PlasticLocalization.Name.WorkspaceMenu_NewFolder :
                PlasticLocalization.Name.WorkspaceMenu_NewFile;
        }
    }
}
