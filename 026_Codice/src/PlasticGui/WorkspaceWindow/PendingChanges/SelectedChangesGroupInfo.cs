/*
 * Summarizes a selection of changes in one pass: a count, "any" flags for several kinds of change,
 * and the name, extension and repository path the items share, which are used to fill filter
 * patterns. BuildFromChangeInfos fills it; the flags are combined with |=, so one matching change
 * is enough to set each.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class SelectedChangesGroupInfo
    {
        public int SelectedCount;
        public bool IsAnyDirectorySelected;
        public bool IsAnyPrivateSelected;
        public bool IsAnyControlledSelected;
        public bool IsAnyLocalChangeSelected;
        public bool IsAnyDeletedSelected;
        public bool IsApplicableDiffWorkspaceContent;
        public FilesFilterPatternsInfo FilterInfo;
        public List<ChangeInfo> SelectedChanges;
        public List<ChangeListInfo> ChangelistsWithSelectedChanges;

        public SelectedChangesGroupInfo()
        {
            FilterInfo = new FilesFilterPatternsInfo();
        }

        public static SelectedChangesGroupInfo BuildFromChangeInfos(
            string wkPath,
            List<ChangeInfo> changes,
            List<ChangeListInfo> changelistsWithSelectedChanges)
        {
            SelectedChangesGroupInfo result = new SelectedChangesGroupInfo();

            // A null list gives a zero count and leaves SelectedChanges and
            // ChangelistsWithSelectedChanges null, so consumers must handle nulls.
            if (changes == null)
                return result;

            result.SelectedChanges = changes;
            result.ChangelistsWithSelectedChanges = changelistsWithSelectedChanges;

            foreach (ChangeInfo change in changes)
            {
                result.SelectedCount++;
                result.IsAnyDirectorySelected |= change.IsDirectory;
                // Each change is either private or controlled, so a mixed selection sets both
                // flags.
                result.IsAnyPrivateSelected |= !ChangeInfoType.IsControlled(change);
                result.IsAnyControlledSelected |= ChangeInfoType.IsControlled(change);
                result.IsAnyLocalChangeSelected |= ChangeInfoType.IsLocalChange(change);
                result.IsAnyDeletedSelected |= ChangeInfoType.IsDeleted(change);
                result.FilterInfo.IsAnyIgnoredSelected |= ChangeInfoType.IsIgnored(change);
                result.FilterInfo.IsAnyHiddenChangedSelected |= ChangeInfoType.IsHiddenChanged(change);

                string fullPath = change.GetFullPath();
                // This CM path, converted with ClientToCM against wkPath, is what CommonFullPath
                // compares.
                string cmPath = Codice.Client.Common.WorkspacePath.ClientToCM(fullPath, wkPath);

                // The first change seeds the common values and the diff flag; later changes can
                // only clear them.
                if (result.SelectedCount == 1)
                {
                    result.IsApplicableDiffWorkspaceContent =
                        DiffOperation.IsApplicableDiffWorkspaceContent(changes[0]);

                    result.FilterInfo.CommonName = Path.GetFileName(fullPath);
                    result.FilterInfo.CommonExtension = change.GetExtension();
                    result.FilterInfo.CommonFullPath = cmPath;
                    continue;
                }

                // Diffing workspace content applies only when exactly one change is selected.
                result.IsApplicableDiffWorkspaceContent = false;

                // Once a common value is null it stays null, because no later value equals null.
                // Example: "a.cs" and "b.cs" clear CommonName but keep CommonExtension.
                if (result.FilterInfo.CommonName != Path.GetFileName(fullPath))
                    result.FilterInfo.CommonName = null;

                if (result.FilterInfo.CommonExtension != change.GetExtension())
                    result.FilterInfo.CommonExtension = null;

                if (result.FilterInfo.CommonFullPath != cmPath)
                    result.FilterInfo.CommonFullPath = null;
            }

            return result;
        }
    }
}
