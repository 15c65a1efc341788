/*
 * Validates tube command arguments: reads the subcommand and dispatches to a check that rejects
 * unknown options, requires mandatory ones and counts positional arguments. A failed check returns
 * false; for an unknown subcommand or an unknown or missing option it also stores a localized
 * message for GetErrorMessage. Failures caused by positional arguments or an unparsable access
 * type store no message. The field is never cleared, so it keeps the last stored message.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;

using Codice.Client.BaseCommands.TubeClient;

namespace Codice.Client.BaseCommands
{
    internal class TubeCmdOptionsChecker
    {
        internal bool CheckOptions(CommandLineArguments cla)
        {
            // All checks below consume arguments with ReadArgument; they work on the result of
            // Duplicate rather than the caller's object.
            cla = cla.Duplicate();

            string subCommand = cla.ReadArgument();

            // A missing subcommand fails without setting a message.
            if (subCommand == null)
                return false;

            switch (subCommand)
            {
                case "config":
                    return CheckConfigOptions(cla);
                case "create":
                case "remove":
                    return CheckMakeRemoveOptions(cla);
                case "local":
                    return CheckListOptions(cla);
                case "remote":
                    return CheckListRemoteOptions(cla);
                case "share":
                    return CheckShareOptions(cla);
                case "unshare":
                    return CheckUnshareOptions(cla);
                case "connect":
                case "disconnect":
                case "status":
                    return CheckConnectionOptions(cla);
            }

            // An unknown subcommand is reported with the unexpected-option message, naming the
            // subcommand.
            mErrorMessage = string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdUnexpectedOption), cla.Command, subCommand);
            return false;
        }

        internal string GetErrorMessage()
        {
            return mErrorMessage;
        }

        internal static AccessType ParseAccessType(
            CommandLineArguments cla)
        {
            // No -a option gives None.
            string accessTypeStr = cla["-a"];

            if (accessTypeStr == null)
                return AccessType.None;

            // For example "pull,PUSH" gives Pull|Push, case-insensitively; "pull,,push" skips the
            // empty entry; "pull,clone" gives None, because one unknown token rejects the whole
            // value.
            string[] accessTypes =
                accessTypeStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            AccessType accessType = AccessType.None;
            foreach (string oneAccessType in accessTypes)
            {
                if (string.Compare(oneAccessType, "pull", true) == 0)
                {
                    accessType |= AccessType.Pull;
                    continue;
                }

                if (string.Compare(oneAccessType, "push", true) == 0)
                {
                    accessType |= AccessType.Push;
                    continue;
                }

                return AccessType.None;
            }

            return accessType;
        }

        /// <summary>
        /// config needs -u and -p, allows -t and --server, and takes no positional argument.
        /// </summary>
        bool CheckConfigOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "-u", "-p",
                "-t", "--server"))
            {
                return false;
            }

            if (!CheckMandatoryOptions(cla, "-u",
                "-p"))
            {
                return false;
            }

            return cla.ReadArgument() == null;
        }

        bool CheckListOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "--server"))
            {
                return false;
            }

            return cla.ReadArgument() == null;
        }

        bool CheckListRemoteOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "-u",
                "-p", "--server"))
            {
                return false;
            }

            return cla.ReadArgument() == null;
        }

        /// <summary>
        /// create and remove need exactly one positional argument.
        /// </summary>
        bool CheckMakeRemoveOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "-u",
                "-p", "--server"))
            {
                return false;
            }

            if (cla.ReadArgument() == null)
                return false;

            return cla.ReadArgument() == null;
        }

        /// <summary>
        /// share needs -u, -a, a positional argument and an -a value that parses to some access
        /// type.
        /// </summary>
        bool CheckShareOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "-u",
                "--server", "-a"))
            {
                return false;
            }

            if (!CheckMandatoryOptions(cla, "-u",
                "-a"))
            {
                return false;
            }

            if (cla.ReadArgument() == null)
                return false;

            return !(TubeCmdOptionsChecker.ParseAccessType(cla) == AccessType.None);
        }

        bool CheckUnshareOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "-u", "--server"))
            {
                return false;
            }

            if (cla.ReadArgument() == null)
                return false;

            // The mandatory -u check comes after the positional check, so a missing argument fails
            // without a message.
            return CheckMandatoryOptions(cla, "-u");
        }

        /// <summary>
        /// connect, disconnect and status accept only --server and common options, and no
        /// positional argument.
        /// </summary>
        bool CheckConnectionOptions(CommandLineArguments cla)
        {
            if (!CheckOptions(cla, "--server"))
                return false;

            return cla.ReadArgument() == null;
        }

        /// <summary>
        /// Allowed options are the given ones plus the common set added by KnownCommandOptions; the
        /// first option outside that list stops the check and is named in the message.
        /// </summary>
        bool CheckOptions(CommandLineArguments cla, params string[] options)
        {
            List<string> optionsList = new List<string>(options);
            KnownCommandOptions.Common.Add(optionsList);

            foreach (string passedOption in cla.GetOptions())
            {
                if (optionsList.Contains(passedOption))
                    continue;
                
                mErrorMessage = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdUnexpectedOption),
                        cla.Command, passedOption);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each expected option must appear with exactly that spelling; the first missing one is
        /// reported.
        /// </summary>
        bool CheckMandatoryOptions(CommandLineArguments cla, params string[] expectedOptions)
        {
            foreach (string option in expectedOptions)
            {
                var exists = false;
                foreach (string passedOption in cla.GetOptions())
                {
                    if (passedOption != option)
                        continue;

                    exists = true;
                    break;
                }

                if (exists)
                    continue;

                mErrorMessage = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMandatoryParameter),
                    cla.Command, option);
                return false;
            }

            return true;
        }

        string mErrorMessage;
    }
}
