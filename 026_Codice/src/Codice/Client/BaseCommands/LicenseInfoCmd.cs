/*
 * Prints a server's license details and its licensed users. Execute picks the target server, turns
 * --active and --inactive into a flag set, and fetches the license data and both user lists from
 * the server. It passes all of this to PrintLicenseInformation, which writes a summary block and
 * then a usage table. The table rows are PrintableSeid entries, chosen by the flags, optionally
 * sorted by --sort, and laid out in two columns. Any exception while fetching or printing is
 * logged at debug level, and the command still returns 0.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Command information and help regarding the licenseinfo command.
    /// </summary>
    public class LicenseInfoCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Returns a short description of the licenseinfo command.
        /// </summary>
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LICENSEINFO");
        }

        /// <summary>
        /// Returns the usage syntax of the licenseinfo command.
        /// </summary>
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LICENSEINFO");
        }

        /// <summary>
        /// Returns the command full help of the licenseinfo command.
        /// </summary>
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LICENSEINFO");
        }

        /// <summary>
        /// Prints the license information and the license usage of the target server.
        /// </summary>
        /// <param name="cla">Command line arguments.</param>
        /// <returns>The command return code (0: success, otherwise if fails).</returns>
        public override int Execute(
            CommandLineArguments cla)
        {
            Commands.ICmdNotifier notifier = this;

            // Only these four options are accepted; --server and --sort are read for their values,
            // while --active and --inactive are read only for presence.
            string[] options =
            {
                "--server",
                "--active",
                "--inactive",
                "--sort",
            };

            string errorMessage;
            if (!Client.BaseCommands.CheckCommandOptions.Check(cla, options, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            string targetServer = GetTargetServer(cla["--server"]);
            SeidListingModifiers seidListingModifiers =
                GetSeidListingModifiers(cla["--active"] != null,
                    cla["--inactive"] != null);

            // All server calls sit inside the try. A server that cannot answer ends the command
            // quietly, keeping whatever lines were already printed, and the exit code stays 0.
            try
            {
                LicenseData licenseInfo = CmConnection.Get()
                    .GetInfoHandler(targetServer).GetLicenseData();

                SEID[] activeSeids;
                SEID[] inactiveSeids;
                GetUsersFromServer(targetServer, out activeSeids, out inactiveSeids);

                PrintLicenseInformation(
                    notifier,
                    targetServer,
                    licenseInfo,
                    seidListingModifiers,
                    activeSeids,
                    inactiveSeids,
                    cla["--sort"]);        
            }
            catch (Exception ex)
            {
                mLog.Debug("Error trying to get license information; probably the server has not this feature yet. Nothing to do.");
                mLog.DebugFormat("Error message: {0}", ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Chooses the server in order of precedence: an explicit --server value, then the server
        /// of the current repository, then the client configuration's default server.
        /// </summary>
        internal static string GetTargetServer(string userServer)
        {
            if (userServer != null)
                return userServer;

            Codice.CM.Common.RepositoryInfo currentRepository = BaseConsoleCmd.GetCurrentRepository();
            if (currentRepository != null)
                return currentRepository.Server;

            return ClientConfig.Get().GetDefaultServer();
        }

        static void PrintLicenseInformation(
            Commands.ICmdNotifier notifier,
            string server,
            LicenseData license,
            SeidListingModifiers listingModifiers,
            SEID[] activeUsers,
            SEID[] inactiveUsers,
            string claSortFlag)
        {
            // The header names the server being reported; blank lines separate it from the summary
            // and the usage table.
            notifier.NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UserInformation),
                server));

            notifier.NotifyMessage("");

            // Only the active count feeds the summary, so inactive users count neither as
            // activated nor against the available seats.
            PrintLicenseSummary(notifier, license, activeUsers.Length);

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LicenseUsage));

            notifier.NotifyMessage("");

            PrintLicenseUsage(notifier, server, listingModifiers, activeUsers, inactiveUsers, claSortFlag);
        }

        static void PrintLicenseSummary(Commands.ICmdNotifier notifier, LicenseData license, int numActiveUsers)
        {
            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LicenseInformation));
            notifier.NotifyMessage("");

            bool hasUnlimitedUsers = license.IsEnabled(Features.UnlimitedUsers);

            // Every summary line is indented by four spaces, matching the left margin of the usage
            // table.
            string infoLineFormat = "    {0}";
            string licensedTo = string.Format(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LicensedTo), license.ClientName);
            notifier.NotifyMessage(string.Format(infoLineFormat, licensedTo));

            // Unlimited (perpetual) licenses show "unlimited" instead of an expiration date.
            string expirationDate = (license.LicenseType == EnumLicenseType.eltUnlimited) ? 
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Unlimited) :
                license.ExpirationDate.ToString();
            expirationDate = string.Format(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ExpirationDate), expirationDate);
            notifier.NotifyMessage(string.Format(infoLineFormat, expirationDate));

            string licenseEdition = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.LicenseEdition),
                LicenseEditionTypes.GetEditionString(license));
            notifier.NotifyMessage(string.Format(infoLineFormat, licenseEdition));

            // With the unlimited-users feature, the licensed count prints as the localized
            // unlimited word and the available-users line is skipped.
            string licensedUsers = hasUnlimitedUsers ?
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Unlimited) :
                    license.UserNumber.ToString();
            licensedUsers = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.LicensedUsers), 
                licensedUsers);
            notifier.NotifyMessage(string.Format(infoLineFormat, licensedUsers));

            string activeUsersLine = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ActivatedUsers),
                numActiveUsers);
            notifier.NotifyMessage(string.Format(infoLineFormat, activeUsersLine));

            if (hasUnlimitedUsers)
            {
                notifier.NotifyMessage("");
                return;
            }

            // Available seats are licensed users minus activated users; for example, 10 licensed
            // and 3 active prints 7.
            string availableUsers = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.AvailableUsers),
                license.UserNumber - numActiveUsers);

            notifier.NotifyMessage(string.Format(infoLineFormat, availableUsers));
            notifier.NotifyMessage("");
        }

        static void PrintLicenseUsage(
            Commands.ICmdNotifier notifier,
            string server,
            SeidListingModifiers listingModifiers,
            SEID[] activeUsers,
            SEID[] inactiveUsers,
            string claSortFlag)
        {
            // The emptiness check looks at both lists before any filtering. When users exist but
            // the flags exclude them all, the header and separator still print, with a zero-width
            // user column.
            if (activeUsers.Length + inactiveUsers.Length == 0)
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdNoLicensedUsers)); 
                return;
            }

            List<PrintableSeid> printableSeids = new List<PrintableSeid>();
            // Active entries are added before inactive ones, and without --sort this insertion
            // order is the printed order.
            if (IsModifierSet(listingModifiers, SeidListingModifiers.Active))
            {
                printableSeids.AddRange(
                    PrintableSeid.FromSeids(activeUsers, server, true));
            }

            if (IsModifierSet(listingModifiers, SeidListingModifiers.Inactive))
            {
                printableSeids.AddRange(
                    PrintableSeid.FromSeids(inactiveUsers, server, false));
            }

            SortPrintableSeids(printableSeids, claSortFlag);

            string activeKey = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ActiveKey);
            string inactiveKey = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.InactiveKey);

            // The user column is as wide as the longest user name, and the status column is as
            // wide as the longer of the two localized status words.
            int userMaxLenght = GetMaxUserLength(printableSeids);
            int statusMaxLength = Math.Max(activeKey.Length, inactiveKey.Length);

            int numSpaces = 3;
            // Doubled braces survive the first Format as placeholders. For example, user width 12
            // and status width 8 yield "    {0,-12}   {1,-8}", which left-aligns both columns with
            // three spaces between them.
            string lineFormat = "    {{0,-{1}}}" + // format for user column
                            "{0}{{1,-{2}}}"; // format for status column
            lineFormat = string.Format(lineFormat, new string(' ', numSpaces),
                userMaxLenght, statusMaxLength);

            notifier.NotifyMessage(string.Format(lineFormat,
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UserKey),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatusKey)));

            // The separator spans both columns plus the gap; for example, 12 + 3 + 8 gives 23
            // dashes.
            notifier.NotifyMessage(string.Format("    {0}",
                new string('-', userMaxLenght + numSpaces + statusMaxLength)));

            foreach (PrintableSeid printableSeid in printableSeids)
            {
                notifier.NotifyMessage(string.Format(lineFormat,
                    printableSeid.User, printableSeid.IsActive ? activeKey : inactiveKey));
            }
        }

        /// <summary>
        /// Fills both lists from the target server's security handler; an exception from either
        /// call propagates to Execute's catch block.
        /// </summary>
        static void GetUsersFromServer(string server, out SEID[] activeUsers, out SEID[] inactiveUsers)
        {
            activeUsers = new SEID[0];
            inactiveUsers = new SEID[0];

            CM.Interfaces.ISecurityHandler securityHandler =
                CmConnection.Get().GetSecurityHandler(server);
            activeUsers = securityHandler.GetActiveUsers();
            inactiveUsers = securityHandler.GetInactiveUsers();
        }

        /// <summary>
        /// Sorts in place by the --sort value: name, status or last_seen. An empty or unrecognised
        /// value leaves the list in insertion order.
        /// </summary>
        static void SortPrintableSeids(List<PrintableSeid> printableSeids, string claSortFlag)
        {
            if (string.IsNullOrEmpty(claSortFlag))
                return;

            IComparer<PrintableSeid> comparer = null;
            switch (claSortFlag)
            {
                case "name":
                    comparer = new PrintableSeid.NameComparer();
                    break;
                case "status":
                    comparer = new PrintableSeid.StatusComparer();
                    break;
                case "last_seen":
                    comparer = new PrintableSeid.LastSeenComparer();
                    break;
            }

            if (comparer != null)
                printableSeids.Sort(comparer);
        }

        /// <summary>
        /// Returns 0 for an empty list, which makes the user column zero-width.
        /// </summary>
        static int GetMaxUserLength(List<PrintableSeid> seids)
        {
            int maxUserNameLength = 0;
            foreach (PrintableSeid seid in seids)
            {
                if (seid.User.Length > maxUserNameLength)
                    maxUserNameLength = seid.User.Length;
            }

            return maxUserNameLength;
        }

        /// <summary>
        /// Maps the two presence flags to a set. Neither flag means All, and both flags give Active
        /// | Inactive, which equals All, so only a single flag narrows the listing.
        /// </summary>
        static SeidListingModifiers GetSeidListingModifiers(bool hasActiveFlag, bool hasInactiveFlag)
        {
            if (!hasActiveFlag && !hasInactiveFlag)
                return SeidListingModifiers.All;

            SeidListingModifiers modifiers = SeidListingModifiers.None;
            
            if (hasActiveFlag)
                modifiers = modifiers | SeidListingModifiers.Active;

            if (hasInactiveFlag)
                modifiers = modifiers | SeidListingModifiers.Inactive;

            return modifiers;
        }

        /// <summary>
        /// True only when every bit of modifier is in flags. For example, All (6) &amp; Active (2)
        /// is 2, so it is set, while Inactive (4) &amp; Active (2) is 0.
        /// </summary>
        static bool IsModifierSet(
            SeidListingModifiers flags, SeidListingModifiers modifier)
        {
            return (flags & modifier) == modifier;
        }

        /// <summary>
        /// Static logger used by Execute's catch block.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("PlasticAPI");

        /// <summary>
        /// Bit flags stored in a byte: Active is 2 and Inactive is 4, so All is 6 and None is 0.
        /// </summary>
        enum SeidListingModifiers : byte
        {
            None = 0x00,
            Active = 0x01 << 1,
            Inactive = 0x02 << 1,
            All = Active | Inactive,
        }

        /// <summary>
        /// Display row for one user identity: the name to print, whether it came from the active
        /// list, and a last-seen time used for sorting.
        /// </summary>
        class PrintableSeid
        {
            internal readonly string User;
            internal readonly bool IsActive;
            internal readonly DateTime LastSeen;

            PrintableSeid(string user, bool isActive, DateTime lastSeen)
            {
                User = user;
                IsActive = isActive;
                LastSeen = lastSeen;
            }

            /// <summary>
            /// Converts a whole list and stamps every entry with the same active state, which is
            /// how the status column knows which list a user came from.
            /// </summary>
            internal static List<PrintableSeid> FromSeids(
                IEnumerable<SEID> seids, string server, bool areActive)
            {
                List<PrintableSeid> printableSeids = new List<PrintableSeid>();

                foreach (SEID seid in seids)
                {
                    printableSeids.Add(
                        FromSeid(seid, server, areActive));
                }

                return printableSeids;
            }

            static PrintableSeid FromSeid(SEID seid, string server, bool isActive)
            {
                // The name is looked up for this SEID on the given server; when the lookup yields
                // null or empty, the raw SEID data is printed instead.
                string user = UserInfo.Get()
                    .GetNameFromSeidOnServer(server, seid);

                // Every entry built here gets DateTime.MinValue as its LastSeen.
                return new PrintableSeid(
                    string.IsNullOrEmpty(user) ? seid.Data : user,
                    isActive,
                    DateTime.MinValue);
            }

            internal class NameComparer : IComparer<PrintableSeid>
            {
                int IComparer<PrintableSeid>.Compare(PrintableSeid x, PrintableSeid y)
                {
                    // string.CompareTo compares using the current culture, so the name order can
                    // differ between locales.
                    return x.User.CompareTo(y.User);
                }
            }

            internal class StatusComparer : IComparer<PrintableSeid>
            {
                int IComparer<PrintableSeid>.Compare(PrintableSeid x, PrintableSeid y)
                {
                    // Negating bool.CompareTo puts true before false, so active users sort ahead
                    // of inactive ones.
                    return -1 * x.IsActive.CompareTo(y.IsActive);
                }
            }

            internal class LastSeenComparer : IComparer<PrintableSeid>
            {
                int IComparer<PrintableSeid>.Compare(PrintableSeid x, PrintableSeid y)
                {
                    // Earlier LastSeen values sort first.
                    return x.LastSeen.CompareTo(y.LastSeen);
                }
            }
        }
    }
}
