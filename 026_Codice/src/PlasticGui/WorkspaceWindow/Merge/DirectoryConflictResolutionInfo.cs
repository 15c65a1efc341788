/*
 * Turns a directory conflict into the user-facing description and the list of resolution actions,
 * checks whether renaming is offered, and proposes a new name for the rename.
 * DirectoryConflictResolutionData groups a conflict, an optional writable xlink, the mount point,
 * the chosen action and the new name, so that a resolution can be passed around as one value.
 * FromDirectoryConflict chooses the DirectoryConflictMessages pair that matches the conflict's
 * runtime type. GetProposeNewItemName builds its name from the destination-side name given by
 * GetOldItemName.
 */
using System.IO;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    /// <summary>
    /// All five values are set together by the constructor; Xlink and NewName may be meaningful
    /// only for some actions.
    /// </summary>
    public struct DirectoryConflictResolutionData
    {
        public DirectoryConflict Conflict;
        public ClientWritableXlinkConflict Xlink;
        public MountPoint MountPoint;
        public DirectoryConflictResolveActions Action;
        public string NewName;

        public DirectoryConflictResolutionData(
            DirectoryConflict conflict,
            ClientWritableXlinkConflict xlink, 
            MountPoint mountPoint,
            DirectoryConflictResolveActions action,
            string newName)
        {
            Conflict = conflict;
            Xlink = xlink;
            MountPoint = mountPoint;
            Action = action;
            NewName = newName;
        }
    }

    public class DirectoryConflictResolutionInfo
    {
        /// <summary>
        /// Both out values start as null, so a conflict that matches none of the type tests returns
        /// null user info and null actions. The tests are separate ifs, not else-ifs. If a conflict
        /// passed more than one test, the last matching block would overwrite the earlier outputs.
        /// </summary>
        public static void FromDirectoryConflict(
            MountPointWithPath mount,
            DirectoryConflict conflict,
            bool bIsCherrypickMerge,
            out DirectoryConflictUserInfo conflictUserInfo,
            out DirectoryConflictAction[] conflictActions)
        {
            conflictUserInfo = null;
            conflictActions = null;

            if (conflict is AddMoveConflict)
            {
                AddMoveConflict addMoveConflict = conflict as AddMoveConflict;

                // One class covers both directions of the conflict; the IsAddMove flag picks the
                // message and action pair.
                if (addMoveConflict.IsAddMove)
                {
                    conflictUserInfo = DirectoryConflictMessages.GetAddMoveConflictUserInfo(
                        addMoveConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetAddMoveConflictActions(
                        addMoveConflict);
                }
                else
                {
                    conflictUserInfo = DirectoryConflictMessages.GetMoveAddConflictUserInfo(
                        addMoveConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetMoveAddConflictActions(
                        addMoveConflict);
                }
            }

            if (conflict is ChangeDeleteConflict)
            {
                ChangeDeleteConflict changeDeleteConflict = conflict as ChangeDeleteConflict;

                // This is the only pair whose actions also receive bIsCherrypickMerge.
                if (changeDeleteConflict.IsChangeDelete)
                {
                    conflictUserInfo = DirectoryConflictMessages.GetChangeDeleteConflictUserInfo(
                        changeDeleteConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetChangeDeleteConflictActions(
                        changeDeleteConflict, bIsCherrypickMerge);
                }
                else
                {
                    conflictUserInfo = DirectoryConflictMessages.GetDeleteChangeConflictUserInfo(
                        changeDeleteConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetDeleteChangeConflictActions(
                        changeDeleteConflict);
                }
            }

            if (conflict is MoveDeleteConflict)
            {
                MoveDeleteConflict moveDeleteConflict = conflict as MoveDeleteConflict;

                if (moveDeleteConflict.IsMoveDelete)
                {
                    conflictUserInfo = DirectoryConflictMessages.GetMoveDeleteConflictUserInfo(
                        moveDeleteConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetMoveDeleteConflictActions(
                        moveDeleteConflict);
                }
                else
                {
                    conflictUserInfo = DirectoryConflictMessages.GetDeleteMoveConflictUserInfo(
                        moveDeleteConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetDeleteMoveConflictActions(
                        moveDeleteConflict);
                }
            }

            if (conflict is EvilTwinConflict)
            {
                EvilTwinConflict evilTwinConflict = conflict as EvilTwinConflict;

                if (evilTwinConflict.IsMovedEvilTwin)
                {
                    conflictUserInfo = DirectoryConflictMessages.GetMovedEvilTwinConflictUserInfo(
                        evilTwinConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetMovedEvilTwinConflictActions(
                        evilTwinConflict);
                }
                else
                {
                    conflictUserInfo = DirectoryConflictMessages.GetEvilTwinConflictUserInfo(
                        evilTwinConflict, mount, bIsCherrypickMerge);
                    conflictActions = DirectoryConflictMessages.GetEvilTwinConflictActions(
                        evilTwinConflict);
                }
            }

            // Cycle-move, divergent-move and loaded-twice conflicts each have a single variant, so
            // no flag is checked.
            if (conflict is CycleMoveConflict)
            {
                CycleMoveConflict cycleMoveConflict = conflict as CycleMoveConflict;

                conflictUserInfo = DirectoryConflictMessages.GetCycleMoveConflictUserInfo(
                    cycleMoveConflict, mount, bIsCherrypickMerge);
                conflictActions = DirectoryConflictMessages.GetCycleMoveConflictActions(
                    cycleMoveConflict);
            }

            if (conflict is DivergentMoveConflict)
            {
                DivergentMoveConflict divergentMoveConflict = conflict as DivergentMoveConflict;

                conflictUserInfo = DirectoryConflictMessages.GetDivergentMoveConflictUserInfo(
                    divergentMoveConflict, mount, bIsCherrypickMerge);
                conflictActions = DirectoryConflictMessages.GetDivergentMoveConflictActions(
                    divergentMoveConflict);
            }

            if (conflict is LoadedTwiceConflict)
            {
                LoadedTwiceConflict loadedTwiceConflict = conflict as LoadedTwiceConflict;

                conflictUserInfo = DirectoryConflictMessages.GetLoadedTwiceConflictUserInfo(
                    loadedTwiceConflict, mount, bIsCherrypickMerge);

                conflictActions = DirectoryConflictMessages.GetLoadedTwiceConflictActions(
                    loadedTwiceConflict);
            }

            // The two xlink cases are given no mount, only the conflict and the cherry-pick flag.
            if (conflict is ReadonlyXlinkConflict)
            {
                ReadonlyXlinkConflict readonlyXlinkConflict = conflict as ReadonlyXlinkConflict;

                conflictUserInfo = DirectoryConflictMessages.GetReadonlyXlinkConflictUserInfo(
                    readonlyXlinkConflict, bIsCherrypickMerge);

                conflictActions = DirectoryConflictMessages.GetReadonlyXlinkConflictActions(
                    readonlyXlinkConflict);
            }

            if (conflict is ClientWritableXlinkConflict)
            {
                ClientWritableXlinkConflict writableXlinkConflict = conflict as ClientWritableXlinkConflict;

                conflictUserInfo = DirectoryConflictMessages.GetWritableXlinkConflictUserInfo(
                    writableXlinkConflict, bIsCherrypickMerge);
                conflictActions = DirectoryConflictMessages.GetWritableXlinkConflictActions(
                    writableXlinkConflict);
            }
        }

        /// <summary>
        /// Returns true as soon as any action is a rename, and false for an empty array. A null
        /// array throws when the foreach starts.
        /// </summary>
        public static bool HasRenameOption(DirectoryConflictAction[] conflictActions)
        {
            foreach (DirectoryConflictAction conflictAction in conflictActions)
            {
                if (conflictAction.ActionKind == DirectoryConflictResolveActions.Rename)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Puts an underscore and the suffix before the extension. For example, report.txt with
        /// suffix S gives report_S.txt, and Makefile gives Makefile_S. For a name like .gitignore,
        /// GetFileNameWithoutExtension is empty and the whole name is the extension, so the suffix
        /// is appended after it, giving .gitignore_S.
        /// </summary>
        public static string GetProposeNewItemName(
            DirectoryConflict conflict,
            string suffix)
        {
            string oldItemName = GetOldItemName(conflict);
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(oldItemName);
            string extension = Path.GetExtension(oldItemName);

            string newName;
            if (nameWithoutExtension == string.Empty)
            {
                newName = string.Format("{0}_{1}",
                    extension,
                    suffix);
            }
            else
            {
                newName = string.Format("{0}_{1}{2}",
                    nameWithoutExtension,
                    suffix,
                    extension);
            }

            return newName;
        }

        /// <summary>
        /// The name comes from the destination diff's path, so the rename applies on the
        /// destination side.
        /// </summary>
        public static string GetOldItemName(DirectoryConflict conflict)
        {
            return MergePathOperations.GetName(conflict.DstDiff.Path);
        }
    }
}
