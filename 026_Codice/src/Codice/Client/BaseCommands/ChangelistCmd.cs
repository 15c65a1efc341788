/*
 * Implements the changelist console command, which either manages user-defined changelists (list,
 * create, delete, edit) or adds and removes workspace paths in a named changelist. Execute
 * validates options and then routes by the first positional argument. That argument is either a
 * subcommand keyword or a changelist name followed by add/rm. Names, new names and descriptions
 * can come from positional arguments or from files given with --namefile, --newnamefile and
 * --descriptionfile. The actual work is delegated to ChangelistManagementCmdImpl or
 * ChangelistContentsCmdImpl for the current workspace, and each path returns 0 on success or 1
 * after reporting usage or an error.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class ChangelistCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGELIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGELIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGELIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Notifications go through the ICmdNotifier view of this command, so errors use
            // NotifyError while the helpers below use NotifyMessage.
            ICmdNotifier notifier = this;

            string[] options = new string[]
            {
                "--symlink",
                "--persistent",
                "--notpersistent",
                "--descriptionfile",
                "--namefile",
                "--newnamefile",
            };

            string error;
            // Any option outside this list is rejected before arguments are read, with the error
            // and usage sent as errors and exit code 1.
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(DoGetUsage());
                return 1;
            }

            string firstArg = cla.ReadArgument();
            // When no positional argument was read, the command lists the workspace's changelists.
            if (cla.ArgumentReadCount() == 0)
                return ListChangelists();

            // "create x" or "add x desc" take the management path; "add --namefile f a.c" is still
            // add, but with a file option it falls through to the contents path with an empty
            // name.
            ChangelistOperation subCommand = ParseSubCommand(firstArg);
            if (IsManagementCommand(subCommand, cla))
                return ProcessChangelistManagementCommand(subCommand, cla);

            if (subCommand != ChangelistOperation.None)
                return ProcessChangelistContentsCommand(subCommand, string.Empty, cla);

            // When the first argument is not a keyword, it is taken as the changelist name and the
            // next argument as the operation: "mylist add a.c" becomes Add on "mylist", while an
            // unknown word there yields None and ends in usage.
            return ProcessChangelistContentsCommand(ParseSubCommand(cla.ReadArgument()), firstArg, cla);
        }

        /// <summary>
        /// Add and Rm are ambiguous between creating or deleting a changelist and editing its
        /// contents; they count as management only when none of the name or description file
        /// options is present. Create, Delete, Edit and List are always management.
        /// </summary>
        static bool IsManagementCommand(ChangelistOperation subCommand, CommandLineArguments cla)
        {
            if (subCommand == ChangelistOperation.None)
                return false;

            if (subCommand == ChangelistOperation.Add || subCommand == ChangelistOperation.Rm)
            {
                return !cla.ContainsOption("--newnamefile")
                    && !cla.ContainsOption("--descriptionfile")
                    && !cla.ContainsOption("--namefile");
            }

            return true;
        }

        /// <summary>
        /// Compares the argument against enum member names without regard to case, so "CREATE" and
        /// "create" match; a null or unknown argument gives None.
        /// </summary>
        ChangelistOperation ParseSubCommand(string arg)
        {
            StringComparison ignoreCase = StringComparison.InvariantCultureIgnoreCase;

            if (ChangelistOperation.Create.ToString().Equals(arg, ignoreCase))
                return ChangelistOperation.Create;

            if (ChangelistOperation.Delete.ToString().Equals(arg, ignoreCase))
                return ChangelistOperation.Delete;

            if (ChangelistOperation.Add.ToString().Equals(arg, ignoreCase))
                return ChangelistOperation.Add;

            if (ChangelistOperation.Rm.ToString().Equals(arg, ignoreCase))
                return ChangelistOperation.Rm;

            if (ChangelistOperation.List.ToString().Equals(arg, ignoreCase))
                return ChangelistOperation.List;

            if (ChangelistOperation.Edit.ToString().Equals(arg, ignoreCase))
                return ChangelistOperation.Edit;

            return ChangelistOperation.None;
        }

        /// <summary>
        /// List ignores further arguments. Create, Delete and Edit go through the path that accepts
        /// --namefile, while the Add and Rm management forms read the name only positionally.
        /// </summary>
        int ProcessChangelistManagementCommand(ChangelistOperation mgmntCommand, CommandLineArguments cla)
        {
            if (mgmntCommand.Equals(ChangelistOperation.List))
                return ListChangelists();

            if (mgmntCommand.Equals(ChangelistOperation.Create)
                || mgmntCommand.Equals(ChangelistOperation.Delete)
                || mgmntCommand.Equals(ChangelistOperation.Edit))
            {
                return ProcessNewManagementCommand(mgmntCommand, cla);
            }

            string changelistName = cla.ReadArgument();
            if (string.IsNullOrEmpty(changelistName))
                return ShowUsage(cla);

            switch (mgmntCommand)
            {
                case ChangelistOperation.Add:
                    // For the positional add form, the optional argument after the name becomes
                    // the description; a null here is turned into an empty string by
                    // AddNewChangelist.
                    string changelistDescription = cla.ReadArgument();
                    return AddNewChangelist(changelistName, changelistDescription, cla);
                case ChangelistOperation.Rm:
                    return DeleteChangelist(changelistName, cla);
            }

            return ShowUsage(cla);
        }

        /// <summary>
        /// When --namefile is present and cannot be used, the helper has already printed the
        /// reason, so only exit code 1 is returned here.
        /// </summary>
        int ProcessNewManagementCommand(ChangelistOperation mgmntCommand, CommandLineArguments cla)
        {
            string changelistName = string.Empty;
            if (cla.ContainsOption("--namefile"))
            {
                if (!TryGetNameFromOption(cla, out changelistName))
                    return 1;
            }
            else changelistName = cla.ReadArgument();

            if (string.IsNullOrEmpty(changelistName))
                return ShowUsage(cla);

            switch (mgmntCommand)
            {
                case ChangelistOperation.Create:
                    string changelistDescription = null;
                    // Create takes its description from --descriptionfile when given, otherwise
                    // from the next positional argument, which may be absent.
                    if (cla.ContainsOption("--descriptionfile"))
                    {
                        if (!TryGetDescriptionFromOption(cla, out changelistDescription))
                            return 1;
                    }
                    else changelistDescription = cla.ReadArgument();

                    return AddNewChangelist(changelistName, changelistDescription, cla);
                case ChangelistOperation.Delete:
                    return DeleteChangelist(changelistName, cla);
                case ChangelistOperation.Edit:
                    return EditChangelist(changelistName, cla);
            }

            return ShowUsage(cla);
        }

        /// <summary>
        /// Only --persistent is consulted here, so a new changelist is non-persistent unless that
        /// flag is present.
        /// </summary>
        int AddNewChangelist(
            string changelistName,
            string changelistDesc,
            CommandLineArguments cla)
        {
            bool isPersistent = cla["--persistent"] != null;

            if (changelistDesc == null)
                changelistDesc = string.Empty;

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            ChangelistManagementCmdImpl impl = new ChangelistManagementCmdImpl(this);
            impl.AddUserDefinedChangelist(wkInfo, changelistName, changelistDesc, isPersistent);

            NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangelistManagementCreated),
                    changelistName));

            return 0;
        }

        int DeleteChangelist(string changelistName, CommandLineArguments cla)
        {
            // A positional argument left after the name makes the command invalid, so "delete a b"
            // shows usage instead of deleting.
            if (!string.IsNullOrEmpty(cla.ReadArgument()))
                return ShowUsage(cla);

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            ChangelistManagementCmdImpl impl = new ChangelistManagementCmdImpl(this);
            impl.DeleteUserDefinedChangelist(wkInfo, changelistName);

            NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangelistManagementDeleted),
                    changelistName));

            return 0;
        }

        int ListChangelists()
        {
            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            ChangelistManagementCmdImpl impl = new ChangelistManagementCmdImpl(this);
            impl.ListUserDefinedChangelists(wkInfo);

            return 0;
        }

        /// <summary>
        /// The argument after the name is either an action keyword (rename or description) or, if
        /// it matches neither, the value itself with action None. For the Description action,
        /// newName carries the description text. Only Rename insists on a non-empty value.
        /// </summary>
        int EditChangelist(string changelistName, CommandLineArguments cla)
        {
            string subCommandArg = cla.ReadArgument();
            EditChangelistAction editAction = ParseEditAction(subCommandArg);

            string newName = null;
            switch (editAction)
            {
                case EditChangelistAction.None:
                    newName = subCommandArg;
                    break;
                case EditChangelistAction.Description:
                    if (!cla.ContainsOption("--descriptionfile"))
                    {
                        newName = cla.ReadArgument();
                    }
                    else if (!TryGetDescriptionFromOption(cla, out newName)) return 1;
                    break;
                case EditChangelistAction.Rename:
                    if (!cla.ContainsOption("--newnamefile"))
                    {
                        newName = cla.ReadArgument();
                        if (string.IsNullOrEmpty(newName))
                            return ShowUsage(cla);
                    }
                    else if (!TryGetNewNameFromOption(cla, out newName)) return 1;
                    break;
            }

            // Persistence stays Unchanged unless a persistence flag is given, so an edit alters it
            // only on request.
            Persistence persistence = GetPersistence(cla);

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            ChangelistManagementCmdImpl impl = new ChangelistManagementCmdImpl(this);
            impl.EditUserDefinedChangelist(wkInfo, changelistName, editAction, newName, persistence);

            // After a rename the success message shows the new name, since the old one no longer
            // exists.
            string displayName = (editAction == EditChangelistAction.Rename) ? newName : changelistName;
            NotifyMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangelistManagementChanged),
                    displayName));

            return 0;
        }

        /// <summary>
        /// Reads the whole file and trims it. A missing, empty-named or unreadable file prints a
        /// message and returns false, leaving the description empty. Any exception while reading is
        /// caught and reported as an unreadable file.
        /// </summary>
        bool TryGetDescriptionFromOption(CommandLineArguments cla, out string description)
        {
            description = string.Empty;

            if (!cla.ContainsOption("--descriptionfile"))
                return false;

            string descriptionFile = cla["--descriptionfile"];

            if (string.IsNullOrEmpty(descriptionFile) || !File.Exists(descriptionFile))
            {
                NotifyMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MessageFileNotFound),
                        descriptionFile));
                return false;
            }

            try
            {
                using (StreamReader reader = new StreamReader(descriptionFile))
                {
                    description = reader.ReadToEnd().Trim();
                }
                return true;
            }
            catch
            {
                NotifyMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MessageFileNotRead),
                        descriptionFile));
                return false;
            }
        }

        bool TryGetNameFromOption(CommandLineArguments cla, out string name)
        {
            return GetNameFromOption(cla, "--namefile", out name);
        }

        bool TryGetNewNameFromOption(CommandLineArguments cla, out string name)
        {
            return GetNameFromOption(cla, "--newnamefile", out name);
        }

        /// <summary>
        /// Shared by --namefile and --newnamefile. Only the first line is used, trimmed: "name\n"
        /// is accepted, while "name\n\n" is rejected as multiline because the second ReadLine
        /// returns an empty string, not null.
        /// </summary>
        bool GetNameFromOption(CommandLineArguments cla, string nameFileKey, out string name)
        {
            name = null;

            if (!cla.ContainsOption(nameFileKey))
                return false;

            string nameFile = cla[nameFileKey];
            if (string.IsNullOrEmpty(nameFile) || !File.Exists(nameFile))
            {
                NotifyMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MessageFileNotFound),
                        nameFile));
                return false;
            }

            try
            {
                bool isMultiline;
                using (StreamReader reader = new StreamReader(nameFile))
                {
                    // On an empty file ReadLine returns null, so Trim throws and the catch below
                    // reports the file as not readable.
                    name = reader.ReadLine().Trim();
                    isMultiline = reader.ReadLine() != null;
                }

                // A name that is blank after trimming is rejected together with multi-line files,
                // with one shared message.
                if (name.Equals(string.Empty) || isMultiline)
                {
                    NotifyMessage(
                        string.Format(
                            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NameEmptyMultilineNotValid),
                            name));
                    return false;
                }

                return true;
            }
            catch
            {
                NotifyMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MessageFileNotRead),
                        nameFile));
                return false;
            }
        }

        /// <summary>
        /// Maps the two flags to a three-way setting; if both are given, --notpersistent wins and
        /// the result is NonPersistent.
        /// </summary>
        static Persistence GetPersistence(CommandLineArguments cla)
        {
            Persistence persistence = Persistence.Unchanged;

            bool isNotPersistent = cla["--notpersistent"] != null;
            bool isPersistent = cla["--persistent"] != null;

            if (isNotPersistent || isPersistent)
            {
                persistence = isNotPersistent ?
                    Persistence.NonPersistent :
                    Persistence.Persistent;
            }

            return persistence;
        }

        /// <summary>
        /// Matches the edit keyword without regard to case; anything else, including null, gives
        /// None, which EditChangelist treats as a plain value.
        /// </summary>
        EditChangelistAction ParseEditAction(string arg)
        {
            StringComparison ignoreCase = StringComparison.InvariantCultureIgnoreCase;
            if (EditChangelistAction.Rename.ToString().Equals(arg, ignoreCase))
                return EditChangelistAction.Rename;
            if (EditChangelistAction.Description.ToString().Equals(arg, ignoreCase))
                return EditChangelistAction.Description;

            return EditChangelistAction.None;
        }

        /// <summary>
        /// A --namefile option replaces any name taken from the first argument; without a name from
        /// either source, the next positional argument is read, and a missing name shows usage.
        /// </summary>
        int ProcessChangelistContentsCommand(
            ChangelistOperation operation,
            string changelistName,
            CommandLineArguments cla)
        {
            if (cla.ContainsOption("--namefile") && !TryGetNameFromOption(cla, out changelistName))
            {
                return 1;
            }

            if (string.IsNullOrEmpty(changelistName))
            {
                changelistName = cla.ReadArgument();
                if (string.IsNullOrEmpty(changelistName))
                    return ShowUsage(cla);
            }

            // Only Add and Rm make sense for contents; any other operation reaching here shows
            // usage.
            switch (operation)
            {
                case ChangelistOperation.Rm:
                    return DeleteFromChangelist(changelistName, cla);
                case ChangelistOperation.Add:
                    return AddToChangelist(changelistName, cla);
            }

            return ShowUsage(cla);
        }

        int DeleteFromChangelist(string changelistName, CommandLineArguments cla)
        {
            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            ChangelistContentsCmdImpl impl = new ChangelistContentsCmdImpl(this);

            // The --symlink flag is passed both to path reading and to the contents operation, so
            // both treat the paths as symlinks.
            bool isSymlink = cla["--symlink"] != null;
            List<string> paths = CommandLinePaths.ReadPaths(cla, isSymlink);

            // With no paths there is nothing to add or remove, so usage is shown rather than
            // calling the implementation.
            if (paths.Count == 0)
                return ShowUsage(cla);

            impl.DeleteFromUserDefinedChangelist(wkInfo, changelistName, paths, isSymlink);

            return 0;
        }

        int AddToChangelist(string changelistName, CommandLineArguments cla)
        {
            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            ChangelistContentsCmdImpl impl = new ChangelistContentsCmdImpl(this);

            bool isSymlink = cla["--symlink"] != null;
            // Paths are read after the changelist name has been consumed, so only the remaining
            // arguments are taken as items to add.
            List<string> paths = CommandLinePaths.ReadPaths(cla, isSymlink);

            if (paths.Count == 0)
                return ShowUsage(cla);

            impl.AddToUserDefinedChangelist(wkInfo, changelistName, paths, isSymlink);

            return 0;
        }

        /// <summary>
        /// Usage is printed as a normal message, not through NotifyError, and the exit code is
        /// always 1.
        /// </summary>
        int ShowUsage(CommandLineArguments cla)
        {
            NotifyMessage(GetUsage(cla));
            return 1;
        }
    }
}
