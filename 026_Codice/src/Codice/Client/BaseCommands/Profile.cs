/*
 * Implements the console commands that create, delete and list the client's server profiles, all
 * working on the profile manager returned by CmConnection.Get(). The create command runs from
 * options when any of its five options is given, or interactively otherwise. Both paths end in
 * CreateProfileFromInformation, which builds a new profile or rebuilds the one already kept for
 * that server, and also stores an access token for SSO and OIDC. The delete command picks a
 * profile by its 1-based position in GetPersistentProfiles or by name. The list command prints
 * that same array through a keyword template that it turns into a string.Format pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using PlasticPipe;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Creates or updates the profile for one server, from command-line options or by prompting the
    /// user.
    /// </summary>
    public class ProfileCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE_CREATE");
        }

        /// <summary>
        /// Returns 1 on an option error, printing the error and then the usage. If none of the five
        /// profile options is on the command line, it prompts interactively; if even one is given,
        /// every value must come from options.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;

            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            return NonePresent(
                    cla, new string[] { "--server", "--username", "--workingmode", "--password", "--token" }) ?
                        CreateProfileInteractive(notifier, GetConsoleReader()) :
                        CreateProfileFromOptions(notifier, cla);
        }

        /// <summary>
        /// Checks run in order and the first failure returns 1: required options, server validity,
        /// then exactly one of password or token (both or neither is rejected), working mode
        /// parsing, then the mode being in SupportedWorkingModes.
        /// </summary>
        int CreateProfileFromOptions(ICmdNotifier notifier, CommandLineArguments cla)
        {
            // An option given with an empty value counts as missing here, while NonePresent in
            // Execute treated it as present.
            if (AnyMissing(cla, new string[] { "--server", "--username", "--workingmode" }))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string server = cla["--server"];

            if (!Codice.Client.Common.CmConnection.Get().IsValidServer(server))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdProfileServerNotValid, server));
                return 1;
            }

            if (string.IsNullOrEmpty(cla["--password"]) == string.IsNullOrEmpty(cla["--token"]))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdProfileSpecifyOnlyPasswordOrToken));
                return 1;
            }

            SEIDWorkingMode workingMode;
            if (!TryParseWorkingMode(cla["--workingmode"], out workingMode))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdProfileWorkingModeNoValid,
                    cla["--workingmode"]));
                return 1;
            }

            if (!IsAny(workingMode, SupportedWorkingModes))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdProfileWorkingModeNotSupported, workingMode));
                return 1;
            }

            string passwordOrToken = cla["--password"] ?? cla["--token"];

            CreateProfileFromInformation(notifier, cla["--server"],
                cla["--username"], passwordOrToken, workingMode);

            return 0;
        }

        /// <summary>
        /// Starts from PlasticServer.Invalid so the helper asks for the server and its working
        /// mode; when it fails, this returns 1 and nothing is saved.
        /// </summary>
        static int CreateProfileInteractive(ICmdNotifier notifier, IConsoleReader consoleReader)
        {
            PlasticServer server;
            SEIDWorkingMode workingMode;
            if (!TryGetRepositoryServerFromCli.TryGet(notifier, PlasticServer.Invalid,
                    consoleReader, out server, out workingMode))
            {
                return 1;
            }

            return DoCreateProfileInteractive(notifier, server, workingMode, consoleReader);
        }

        /// <summary>
        /// Asks for credentials until it gets some. After each CmException it prints the message
        /// and asks whether to retry; a "no" returns 1.
        /// </summary>
        static int DoCreateProfileInteractive(ICmdNotifier notifier,
            PlasticServer plasticServer, SEIDWorkingMode workingMode, IConsoleReader consoleReader)
        {
            Credentials credentials;
            string authTypeLabel;

            while (true)
            {
                bool isLabelChangeUserActive;
                string domain;

                try
                {
                    credentials = AskCredentialsToUser.GetCredentials(
                        PlasticMethodExceptionHandling.GetCredentialsHandler(),
                        plasticServer,
                        workingMode,
                        AskCredentialsToUser.Reason.ConnectToServer,
                        CmConnection.Get(),
                        out isLabelChangeUserActive,
                        out domain,
                        out authTypeLabel);
                }
                catch (CmException e)
                {
                    notifier.NotifyError(e.Message);
                    string question = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdProfileRetry);

                    if (!ConfigureHelper.GetYesOrNoAnswer(question, true, consoleReader))
                        return 1;

                    continue;
                }

                break;
            }

            // Not valid workmode
            if (!IsAny(credentials.Mode, SupportedWorkingModes))
                return 0;

            // For SSO and OIDC the credential's password is passed as the secret; for the other
            // modes authTypeLabel is passed in its place.
            CreateProfileFromInformation(notifier, plasticServer.OriginalUrl, credentials.User.Data,
                (credentials.Mode == SEIDWorkingMode.SSOWorkingMode || credentials.Mode == SEIDWorkingMode.OIDCWorkingMode) ?
                credentials.User.Password : authTypeLabel,
                credentials.Mode);

            return 0;
        }

        /// <summary>
        /// Looks up the profile by server. If none exists, a new one is created; if one exists, its
        /// name and connection type are kept and only the working mode and security config are
        /// replaced. AddOrEditProfileByServer then stores the result.
        /// </summary>
        static void CreateProfileFromInformation(ICmdNotifier notifier,
            string server, string username, string passwordOrToken, SEIDWorkingMode workingMode)
        {
            ProfileManager profileManager = Codice.Client.Common.CmConnection.Get().GetProfileManager();

            var securityConfigStr = UserInfo.GetSecurityConfigStr(
                workingMode, username, passwordOrToken);

            ServerProfile currentProfile = profileManager.GetProfileForServer(server);

            var profile = currentProfile == null ?
                ProfileManager.CreateProfile(server, workingMode, securityConfigStr) :
                new ServerProfile(currentProfile.Name, server,
                    workingMode.ToString(), securityConfigStr, currentProfile.ConnectionType);

            profileManager.AddOrEditProfileByServer(profile);

            // Only the token-based modes also save the secret as an access token for the server
            // and user.
            if (workingMode == SEIDWorkingMode.SSOWorkingMode
                || workingMode == SEIDWorkingMode.OIDCWorkingMode)
            {
                Codice.Client.Common.CmConnection.Get().SaveAccessToken(server, username, passwordOrToken);
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdProfileCreateSuccess,
                profile.Name));
        }

        /// <summary>
        /// Returns false as soon as any option is present, even with an empty value; with no
        /// options listed it returns true.
        /// </summary>
        static bool NonePresent(CommandLineArguments cla, params string[] options)
        {
            foreach (string option in options)
            {
                if (cla[option] != null)
                    return false;
            }

            return true;
        }

        static bool AnyMissing(CommandLineArguments cla, params string[] options)
        {
            foreach (string option in options)
            {
                if (string.IsNullOrEmpty(cla[option]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A linear search over the supported modes; an empty list yields false.
        /// </summary>
        static bool IsAny(SEIDWorkingMode workingMode, params SEIDWorkingMode[] targetWorkingModes)
        {
            foreach (var targetWorkingMode in targetWorkingModes)
            {
                if (workingMode == targetWorkingMode)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Enum.Parse with this overload is case-sensitive and also accepts numeric strings. On
        /// failure the out value is set to ManualWorkingMode only because it must be assigned, and
        /// false is returned.
        /// </summary>
        static bool TryParseWorkingMode(string arg, out SEIDWorkingMode result)
        {
            try
            {
                result = (SEIDWorkingMode)Enum.Parse(typeof(SEIDWorkingMode), arg);
                return true;
            }
            catch
            {
                result = SEIDWorkingMode.ManualWorkingMode;
                return false;
            }
        }

        /// <summary>
        /// The only modes a profile can be created with; the options path rejects other modes, and
        /// the interactive path skips them.
        /// </summary>
        static readonly SEIDWorkingMode[] SupportedWorkingModes = new[]
        {
            SEIDWorkingMode.UPWorkingMode,
            SEIDWorkingMode.LDAPWorkingMode,
            SEIDWorkingMode.SSOWorkingMode,
            SEIDWorkingMode.OIDCWorkingMode,
        };
    }

    /// <summary>
    /// Deletes a stored profile, chosen either by its 1-based list position or by its name.
    /// </summary>
    public class ProfileDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;

            if (!CheckCommandOptions.Check(cla, new string[] { "--index", "--name" }, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A bare argument cannot be combined with --index or --name. It is read as an index if
            // it parses as an integer, so a profile literally named "2" can only be deleted with
            // --name 2.
            string argument = cla.ReadArgument();
            string index = cla["--index"];
            string name = cla["--name"];

            if (argument != null)
            {
                if (index != null || name != null)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                int parsedIndex;
                return int.TryParse(argument, out parsedIndex) ?
                    DeleteByIndex(notifier, parsedIndex) : DeleteByName(notifier, argument);
            }

            // Without a bare argument, exactly one of --index and --name must be given; both or
            // neither prints the usage.
            if ((index == null) == (name == null))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            if (index != null)
            {
                int parsedIndex;
                if (!int.TryParse(index, out parsedIndex))
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                return DeleteByIndex(notifier, parsedIndex);
            }

            return DeleteByName(notifier, name);
        }

        /// <summary>
        /// The index is 1-based over GetPersistentProfiles, the same numbering ProfileListCmd
        /// prints. With three profiles, 1 to 3 are valid and 0 or 4 reports "not found" and returns
        /// 1.
        /// </summary>
        int DeleteByIndex(ICmdNotifier notifier, int index)
        {
            ProfileManager profileManager = Codice.Client.Common.CmConnection.Get().GetProfileManager();

            ServerProfile[] profiles = profileManager.GetPersistentProfiles();
            if (index < 1 || index > profiles.Length)
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdProfileIndexNotFound, index));
                return 1;
            }

            ServerProfile serverProfile = profiles[index - 1];

            // The deletion is only persisted once Save runs.
            profileManager.DeleteProfile(serverProfile.Name);
            profileManager.Save();

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdProfileIndexDeleted, serverProfile.Name));

            return 0;
        }

        static int DeleteByName(ICmdNotifier notifier, string name)
        {
            ProfileManager profileManager = Codice.Client.Common.CmConnection.Get().GetProfileManager();

            if (!profileManager.ExistsProfileWithName(name))
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdProfileNameNotFound, name));
                return 1;
            }

            profileManager.DeleteProfile(name);
            profileManager.Save();

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdProfileNameDeleted, name));

            return 0;
        }
    }

    /// <summary>
    /// Prints each persistent profile on its own line, in a default aligned layout or in a
    /// user-supplied keyword template.
    /// </summary>
    public class ProfileListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, new string[] { "--format" }, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string format = cla["--format"];

            bool isDefaultFormat = format == null;
            // User names are resolved only when the output shows them: always in the default
            // format, or when a custom format names {user or position {3.
            bool includeUserData = isDefaultFormat || PrintableServerProfileRow.FormatIncludesUser(format);

            ProfileManager profileManager = Codice.Client.Common.CmConnection.Get().GetProfileManager();
            ServerProfile[] profiles = profileManager.GetPersistentProfiles();

            // With no profiles, the "no profiles" message appears only in the default format, so a
            // custom format prints nothing; both cases return 0.
            if (profiles == null || profiles.Length == 0)
            {
                if (isDefaultFormat)
                {
                    notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdProfileNoProfiles));
                }
                return 0;
            }

            // A null resolver makes Build leave the user name empty, which avoids resolving users
            // that will not be printed.
            var userNameResolver = includeUserData ? new UserNameResolver() : null;

            List<PrintableServerProfileRow> tableData = profiles.Select(
                profile => PrintableServerProfileRow.Build(profile, userNameResolver))
                .ToList();

            var formatString = PrintableServerProfileRow.ConvertRowFormatToFormatString(
                isDefaultFormat ? PrintableServerProfileRow.BuildDefaultRowFormat(tableData) : format);

            // Row numbers start at 1 to match the indexes ProfileDeleteCmd accepts.
            for (int i = 0; i < tableData.Count; i++)
            {
                var row = tableData[i];
                notifier.NotifyMessage(row.Format(i + 1, formatString));
            }

            return 0;
        }

        /// <summary>
        /// Pairs a profile with its resolved user name and turns keyword templates such as
        /// "{server,-20}" into positional string.Format patterns.
        /// </summary>
        class PrintableServerProfileRow
        {
            internal static PrintableServerProfileRow Build(
                ServerProfile serverProfile, UserNameResolver resolver)
            {
                string userName = (resolver == null) ?
                    string.Empty :
                    resolver.GetUserName(SEIDWorkingModeConverter.GetEnumWorkingMode(
                        serverProfile.WorkingMode), serverProfile.SecurityConfig);

                return new PrintableServerProfileRow(serverProfile, userName);
            }

            /// <summary>
            /// Matches both the keyword form and the positional form of the user field, since
            /// ConvertRowFormatToFormatString maps {user to {3.
            /// </summary>
            internal static bool FormatIncludesUser(string format)
            {
                return format.IndexOf('{' + PROFILE_USER_KEYWORD) >= 0 ||
                    format.IndexOf("{3") >= 0;
            }

            /// <summary>
            /// Needs at least one row, since Max throws on an empty sequence; Execute returns early
            /// before that case. With 12 rows, a longest server of 20 characters and a longest user
            /// of 8, the index width is floor(log10(12)+1) = 2, giving "{index,2}  {server,-20}
            /// {user,8}  {workingmode}": index and user right-aligned, server left-aligned.
            /// </summary>
            internal static string BuildDefaultRowFormat(List<PrintableServerProfileRow> tableData)
            {
                int maxIndexLength = (int)Math.Floor(Math.Log10(tableData.Count) + 1);
                int maxServerLength = tableData.Select(p => p.mServerProfile.Server.Length).Max();
                int maxUserLength = tableData.Select(p => p.mSolvedUserName.Length).Max();

                return string.Format(
                    "{{index,{0}}}  {{server,-{1}}}  {{user,{2}}}  {{workingmode}}",
                            maxIndexLength, maxServerLength, maxUserLength);
            }

            internal static string ConvertRowFormatToFormatString(string formatStr)
            {
                // Only the opening brace and keyword are replaced, so any alignment or format
                // suffix and the closing brace survive. "{server,-15}" becomes "{2,-15}". "{tab}"
                // and "{newline}" are replaced whole because they take no arguments.
                var result = formatStr.Replace("{tab}", "\t");
                result = result.Replace("{newline}", Environment.NewLine);
                result = result.Replace("{index", "{0");
                result = result.Replace("{name", "{1");
                result = result.Replace("{server", "{2");
                result = result.Replace("{user", "{3");
                result = result.Replace("{workingmode", "{4");
                result = result.Replace("{securityconfig", "{5");
                return result;
            }

            PrintableServerProfileRow(
                ServerProfile profile, string solvedUserName)
            {
                mServerProfile = profile;
                mSolvedUserName = solvedUserName;
            }

            /// <summary>
            /// The argument positions 0 to 5 must stay in step with the numbers
            /// ConvertRowFormatToFormatString substitutes for each keyword.
            /// </summary>
            internal string Format(int index, string formatStr)
            {
                return string.Format(formatStr,
                    index,
                    mServerProfile.Name,
                    mServerProfile.Server,
                    mSolvedUserName,
                    mServerProfile.WorkingMode,
                    mServerProfile.SecurityConfig);
            }

            readonly ServerProfile mServerProfile;
            /// <summary>
            /// Holds an empty string when no resolver was used.
            /// </summary>
            readonly string mSolvedUserName;

            const string TAB_KEYWORD = "tab";
            const string NEW_LINE_KEYWORD = "newline";

            const string PROFILE_INDEX_KEYWORD = "index";
            const string PROFILE_NAME_KEYWORK = "name";
            const string PROFILE_SERVER_KEYWORD = "server";
            const string PROFILE_USER_KEYWORD = "user";
            const string PROFILE_WORKING_MODE_KEYWORD = "workingmode";
            const string PROFILE_SECURITY_CONFIG_KEYWORD = "securityconfig";
        }
    }
}
