/*
 * Lists the users and groups a server knows, or the members of one group, and prints them to the
 * console. Execute checks the options and reads the server name as the first argument. It allows
 * one listing mode at most and fetches the members through that server's security handler. It then
 * prints one line per member, in columns whose width comes from the longest name. With --verbose
 * each line also carries data from UserInfo, or the member's name when that lookup fails.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ListUsersCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LISTUSERS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LISTUSERS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LISTUSERS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            var validOptions = new string[] {
                "--onlyusers",
                "-u",
                "--onlygroups",
                "-g",
                "--group",
                "--filter",
                "--verbose"
            };

            string strError;
            if (!CheckCommandOptions.Check(cla, validOptions, out strError))
            {
                notifier.NotifyError(strError);
                return 1;
            }

            string serverName = cla.ReadArgument();

            // The server name is required, so if no argument was read the usage is printed and the
            // command returns 1.
            if (cla.ArgumentReadCount() < 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            bool onlyUsers = cla["--onlyusers"] != null ||
                cla["-u"] != null;

            bool onlyGroups = cla["--onlygroups"] != null ||
                cla["-g"] != null;

            bool inGroup = cla["--group"] != null;

            bool verbose = cla["--verbose"] != null;

            // The XOR is false when exactly two of the three modes are set, so such pairs are
            // rejected. One mode on its own, or none at all, passes.
            if ((onlyUsers || onlyGroups || inGroup) && !(onlyUsers ^ onlyGroups ^ inGroup))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string filter = cla["--filter"];
            // GetGroupMembers takes no filter, so a non-empty filter combined with --group is
            // rejected.
            if (!String.IsNullOrEmpty(filter) && inGroup)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A missing --filter is passed to the handler as an empty string.
            if (filter == null)
                filter = string.Empty;

            SecurityMember[] members = null;

            if (onlyUsers)
            {
                members = CmConnection.Get().GetSecurityHandler(serverName).GetUsers(filter);
            }
            else if (onlyGroups)
            {
                members = CmConnection.Get().GetSecurityHandler(serverName).GetGroups(filter);
            }
            else if (inGroup)
            {
                members = CmConnection.Get().GetSecurityHandler(serverName).
                    GetGroupMembers(
                        cla["--group"], true);
            }
            else
            {
                members = CmConnection.Get().GetSecurityHandler(serverName).
                    GetSecurityMembers(filter);
            }

            // An empty result prints nothing and still counts as success.
            if (members == null || members.Length == 0)
                return 0;

            string fmtMessage;
            // A single mode without --verbose prints bare names, since there is no other column to
            // line up.
            if ((onlyGroups || onlyUsers || inGroup) && !verbose)
            {
                fmtMessage = "{0}";
            }
            else
            {
                // The doubled braces survive the first Format as placeholders. For example, with
                // no mode, --verbose and a longest name of 5, "{{0,-{0}}} {{1}} {{2}}" becomes
                // "{0,-5} {1} {2}".
                fmtMessage = "{{0,-{0}}}";
                if (!onlyGroups && !onlyUsers && !inGroup)
                {
                    fmtMessage += " {{1}}";
                }
                if (verbose)
                {
                    fmtMessage += " {{2}}";
                }

                int length = 0;
                foreach (SecurityMember member in members)
                {
                    length = Math.Max(length, member.Name.Length);
                }
                fmtMessage = String.Format(fmtMessage, length);
            }

            foreach (SecurityMember member in members)
            {
                // All three values are always passed, and Format ignores any of them that the
                // chosen pattern has no placeholder for.
                notifier.NotifyMessage(
                    String.Format(
                        fmtMessage,
                        member.Name,
                        GetTypeString(member),
                        verbose ? GetUserData(member, serverName) : string.Empty));
            }

            return 0;
        }

        /// <summary>
        /// Any exception from the lookup is swallowed, and a member whose SEID cannot be found
        /// shows its name instead.
        /// </summary>
        static string GetUserData(SecurityMember member, string server)
        {
            SEID seid = null;

            try
            {
                seid = UserInfo.Get().GetSeidFromNameOnServer(
                    server, member.Name, member.IsGroup);
            }
            catch { }

            if (seid == null)
                return member.Name;

            return seid.Data;
        }

        /// <summary>
        /// Returns the localized "group" or "user" label, used as the second column when no mode is
        /// set.
        /// </summary>
        static string GetTypeString(SecurityMember member)
        {
            return BaseCommandsLocalization.GetString(member.IsGroup ?
                BaseCommandsLocalization.Name.Group :
                BaseCommandsLocalization.Name.User);
        }
    }
}
