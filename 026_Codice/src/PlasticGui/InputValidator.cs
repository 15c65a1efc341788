/*
 * Validates dialog input before an operation runs, returning a bool plus a localized message
 * through an out parameter. Two conventions coexist. The Check*Exists methods ask the server, the
 * configuration or workspace storage, and return true when the name is already taken. The IsValid*
 * methods check format and return true when the input is acceptable. ArgumentsCheck failures
 * arrive as exceptions and are turned into their messages. Whenever the input raises no objection,
 * the message is null.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui
{
    public static class InputValidator
    {
        /// <summary>
        /// Only the name is filled into the MarkerInfo, so the lookup is by label name within
        /// repSpec. True means the label already exists, and the message names both the label and
        /// the repository.
        /// </summary>
        public static bool CheckLabelExists(
            RepositorySpec repSpec,
            string labelName,
            out string errorMessage)
        {
            MarkerInfo markerInfo = new MarkerInfo();
            markerInfo.Name = labelName;
            if (Plastic.API.CheckLabelExists(repSpec, markerInfo))
            {
                errorMessage = string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelNameAlreadyExists),
                    labelName, repSpec);
                return true;
            }
            errorMessage = null;
            return false;
        }

        /// <summary>
        /// Returns true when the label can be created in every xlinked repository. A null or empty
        /// list passes. The first unresolved xlink, or the first repository that already holds the
        /// label, stops the loop with false and that message.
        /// </summary>
        public static bool IsLabelValidInXlinkedRepositories(
            List<ClientXlink> xlinks, 
            string labelName, 
            out string errorMessage)
        {
            errorMessage = null;

            if (xlinks == null)
                return true;

            foreach (ClientXlink xlink in xlinks)
            {
                // An unresolved xlink fails the whole check at once, before any later repository
                // is queried. The message shows its changeset GUID and repository spec.
                if (xlink.IsUnresolved)
                {
                    errorMessage = string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.StatusUnderUnresolvedXlink),
                        xlink.ChangesetGuid, xlink.RepSpec);
                    return false;
                }

                // The result is inverted here: CheckLabelExists returns true on a conflict, which
                // means invalid. When there is no conflict it resets errorMessage to null.
                bool isErrorInLabel = CheckLabelExists(
                    xlink.RepSpec, labelName, out errorMessage);
                if (isErrorInLabel)
                    return false;
            }
            return true;
        }

        public static bool CheckBranchExists(
            RepositorySpec repSpec,
            long parentBranchId,
            string branchName,
            out string errorMessage)
        {
            // The parent branch id is sent along with the name, so the existence query carries
            // both rather than the bare name.
            BranchInfo branchInfo = new BranchInfo(branchName);
            branchInfo.ParentBranch = parentBranchId;
            if (Plastic.API.CheckBranchExists(repSpec, branchInfo))
            {
                errorMessage = string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchNameAlreadyExists),
                    branchName);
                return true;
            }
            errorMessage = null;
            return false;
        }

        public static bool CheckAttributeExists(
            RepositorySpec repSpec,
            string attributeName,
            out string errorMessage)
        {
            // An attribute id of -1 means no attribute with that name exists; any other id counts
            // as taken.
            if (Plastic.API.GetAttributeIdForRepository(repSpec, attributeName) != -1)
            {
                string sMsg = PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeNameAlreadyExists);
                errorMessage = string.Format(sMsg, attributeName, repSpec);
                return true;
            }
            errorMessage = null;
            return false;
        }

        public static bool CheckRepositoryExists(
            string repServer,
            string repName,
            out string errorMessage)
        {
            if (Plastic.API.CheckRepositoryExists(repServer, repName))
            {
                errorMessage = string.Format(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RepositoryNameAlreadyExists),
                    repName);
                return true;
            }

            errorMessage = null;
            return false;
        }

        /// <summary>
        /// Here true means the server answered, the opposite sense of the Check*Exists methods. A
        /// false answer gives a generic unavailable message, and any exception becomes false with
        /// the exception text.
        /// </summary>
        public static bool CheckServerConnection(
            string repServer,
            out string errorMessage)
        {
            try
            {
                if (Plastic.API.CheckServerConnection(repServer))
                {
                    errorMessage = null;
                    return true;
                }
                else
                {
                    errorMessage = PlasticLocalization.GetString(
                        PlasticLocalization.Name.RepositoryServerIsNotAvailable);
                    return false;
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        public static bool CheckWorkspaceExists(string wkName, string wkPath, out string errorMessage)
        {
            errorMessage = null;

            // With no workspaces at all nothing can collide, so the answer is false with a null
            // message.
            List<WorkspaceGuiEntry> wkEntries = Plastic.API.GetAllWorkspaces();
            if (wkEntries == null || wkEntries.Count == 0)
                return false;

            // Each entry is checked for its name first and then its path. The first entry that
            // conflicts decides which message is returned.
            foreach (WorkspaceGuiEntry entry in wkEntries)
            {
                // Plain == on strings is ordinal and case-sensitive, so names that differ only in
                // case do not collide.
                if (entry.Info.Name == wkName)
                {
                    errorMessage = string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceNameAlreadyExists),
                        wkName);
                    return true;
                }

                // Without a path, only names are compared.
                if (string.IsNullOrEmpty(wkPath))
                    continue;

                // GetFullPath turns a relative wkPath into an absolute one, based on the current
                // directory, before PathHelper.IsContainedOn compares it with the entry's client
                // path.
                if (PathHelper.IsContainedOn(Path.GetFullPath(wkPath), entry.Info.ClientPath))
                {
                    errorMessage = string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.WorkspacePathAlreadyUsed),
                        wkPath);
                    return true;
                }
            }

            return false;
        }

        public static bool CheckSyncViewExists(
            string viewName,
            out string errorMessage)
        {
            errorMessage = null;

            // Sync view names are compared exactly, so a different casing counts as a new view.
            foreach (SyncView view in Plastic.ConfigAPI.ReadSyncViews())
            {
                if (view.Name == viewName)
                {
                    errorMessage = string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewNameAlreadyExists),
                        viewName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the generic enter-repository text as the empty-name message; the other overload
        /// lets callers supply their own wording.
        /// </summary>
        public static bool IsValidRepositoryName(string name, out string errorMessage)
        {
            return IsValidRepositoryName(
                name, PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterRepository), out errorMessage);
        }

        public static bool IsValidRepositoryName(
            string name,
            string emptyNameErrorMessage,
            out string errorMessage)
        {
            // Null and empty names share the caller-supplied message. Whitespace-only names go on
            // to ArgumentsCheck.
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = emptyNameErrorMessage;
                return false;
            }

            try
            {
                // Length, against the 100 limit, is checked before the naming rules. An overlong
                // name therefore reports the size error even if it also breaks the rules, and the
                // first check that throws supplies errorMessage.
                ArgumentsCheck.CheckFieldSize(
                    name,
                    LocalizedField.GetRepNameField(),
                    100);
                ArgumentsCheck.CheckRepositoryName(
                    name,
                    LocalizedField.GetRepNameField());
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            errorMessage = null;
            return true;
        }

        public static bool IsValidRepSpec(string repSpec, out string errorMessage)
        {
            // An empty spec reuses the enter-repository prompt as its error.
            if (string.IsNullOrEmpty(repSpec))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterRepository);
                return false;
            }

            try
            {
                // Only the part before the first '@' is length-checked, while CheckRepSpec sees
                // the whole string. For "code@local" the name checked for size is "code"; a string
                // without '@' is checked whole.
                string repName = repSpec.Split('@')[0];

                ArgumentsCheck.CheckFieldSize(
                    repName,
                    LocalizedField.GetRepNameField(),
                    100);

                ArgumentsCheck.CheckRepSpec(
                    repSpec,
                    LocalizedField.GetRepSpecField());
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            errorMessage = null;
            return true;
        }

        public static bool IsValidLabelName(string name, out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.LabelNameEmpty);
                return false;
            }

            try
            {
                // Labels are checked with the GetMkNameField label and the 100 limit, then with
                // CheckLabelName.
                ArgumentsCheck.CheckFieldSize(
                    name,
                    LocalizedField.GetMkNameField(),
                    100);
                ArgumentsCheck.CheckLabelName(
                    name,
                    LocalizedField.GetMkNameField());

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public static bool IsValidBranchName(string name, out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchNameEmpty);
                return false;
            }

            try
            {
                ArgumentsCheck.CheckFieldSize(
                    name,
                    LocalizedField.GetBrNameField(),
                    100);
                // Branch names go through the generic object-name rules after the 100 limit.
                ArgumentsCheck.CheckObjectName(
                    name,
                    LocalizedField.GetBrNameField());

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Only emptiness is checked; any non-empty string is accepted.
        /// </summary>
        public static bool IsValidOrganizationName(string name, out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.CouldNotGetOrganizationNameFromCredentials);
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Uses the same object-name rules, 100 limit and field label as workspace names.
        /// </summary>
        public static bool IsValidAttributeName(string name, out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeNameEmpty);
                return false;
            }

            try
            {
                ArgumentsCheck.CheckFieldSize(
                    name,
                    LocalizedField.GetWkNameField(),
                    100);
                ArgumentsCheck.CheckObjectName(
                    name,
                    LocalizedField.GetWkNameField());

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public static bool IsValidWorkspaceName(string name, out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.WorkspaceNameEmpty);
                return false;
            }

            try
            {
                ArgumentsCheck.CheckFieldSize(
                    name,
                    LocalizedField.GetWkNameField(),
                    100);
                ArgumentsCheck.CheckObjectName(
                    name,
                    LocalizedField.GetWkNameField());

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks run in this order: emptiness, characters from Path.GetInvalidPathChars, a write
        /// test on disk, then the 1000 limit. The write test runs outside the try block, so any
        /// exception from it other than UnauthorizedAccessException leaves this method.
        /// </summary>
        public static bool IsValidWorkspacePath(string path, out string errorMessage)
        {
            if (string.IsNullOrEmpty(path))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.WorkspacePathEmpty);
                return false;
            }

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.InvalidCharsInPath);
                return false;
            }

            // This step can create and delete a directory on disk, so this validation has side
            // effects.
            if (!IsAuthorizedWorkspacePath(path))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.WorkspacePathUnauthorizedAccess);
                return false;
            }

            try
            {
                ArgumentsCheck.CheckFieldSize(
                    path,
                    LocalizedField.GetWkPathField(),
                    1000);

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public static bool IsValidComment(string comment, out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        public static bool IsValidChangelistName(string changelistName, out string errorMessage)
        {
            if (string.IsNullOrEmpty(changelistName))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangelistNameEmpty);
                return false;
            }

            // Reserved names are matched ignoring case with the invariant culture, so every casing
            // of a reserved name is refused.
            foreach (string reservedName in ChangeListConstants.ReservedNames)
            {
                if (reservedName.Equals(changelistName, StringComparison.InvariantCultureIgnoreCase))
                {
                    errorMessage = ClientCommonLocalization.GetString(
                        ClientCommonLocalization.Name.ChangelistInvalidName,
                        changelistName);
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }

        public static bool CheckChangelistExists(
            WorkspaceInfo wkInfo, 
            string changelistName, 
            out string errorMessage)
        {
            // Reads the workspace's own changelist storage; a non-null result for the name means
            // the name is already in use.
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            if (storage.LoadChangeListFromName(changelistName, false) != null)
            {
                errorMessage = ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.ChangelistAlreadyExist,
                    changelistName);
                return true;
            }

            errorMessage = null;
            return false;
        }

        /// <summary>
        /// Network share paths are accepted without touching the disk. Otherwise the loop climbs
        /// from the parent of path until it reaches a directory that exists, and that directory's
        /// writability decides the result. For "/home/u/ws/new", where only "/home/u" exists, it
        /// tries "/home/u/ws", then "/home/u", and tests "/home/u". Reaching a root with no parent
        /// gives false.
        /// </summary>
        static bool IsAuthorizedWorkspacePath(string path)
        {
            if (PlasticNetworkShare.IsNetworkSharePath(path))
                return true;

            DirectoryInfo parentDirInfo = null;

            do
            {
                parentDirInfo = Directory.GetParent(path);

                if (parentDirInfo == null)
                    return false;

                // path is reassigned so that the next GetParent call climbs one more level.
                path = parentDirInfo.FullName;

            } while (!Directory.Exists(path));

            // At this point parentDirInfo holds the nearest existing ancestor, because the loop
            // only exits once path exists.
            return IsWritableDirectory(parentDirInfo.FullName);
        }

        /// <summary>
        /// Proves write access by creating and then deleting a GUID-named subdirectory, whose name
        /// is unlikely to clash with existing content. Only UnauthorizedAccessException maps to
        /// false; any other exception propagates.
        /// </summary>
        static bool IsWritableDirectory(string fullName)
        {
            try
            {
                string testDirectory = Path.Combine(fullName, Guid.NewGuid().ToString());
                Directory.CreateDirectory(testDirectory);
                Directory.Delete(testDirectory);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        const string SERVER_PORT_SEPARATOR = ":";
    }
}
