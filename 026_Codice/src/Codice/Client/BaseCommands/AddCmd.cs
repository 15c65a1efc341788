/*
 * Runs the console add command. Execute checks the options and collects the items to add from the
 * arguments. It then builds the format strings and an AddOptions object, hands them to AddCmdImpl
 * with this command as notifier, and turns the returned result into an exit code. After the add,
 * any skipped item errors are printed, and a failed trigger is rethrown last. Description, usage
 * and help text all come from localized resource keys.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;


namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The three DoGet methods only supply localized text; the base class joins them, so usage
    /// starts with the description and help adds the help text after both.
    /// </summary>
    public class AddCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_ADD");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_ADD");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                    "CMD_HELP_ADD");
        }

        /// <summary>
        /// Exit code 1 covers bad options, no arguments and an add that returns no result; a failed
        /// trigger is rethrown after ignored errors are reported.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            // The command is its own notifier, so messages and errors from the add go through this
            // command's console printer.
            ICmdNotifier notifier = this;

            // Any option outside this list fails the command with exit code 1 before any argument
            // is read.
            string[] options = {
                "--format"       ,
                "--errorformat"  ,
                "--coparent"      ,
                "-R"             ,
                "-r"             ,
                "--recursive"    ,
                "--noinfo"       ,
                "--silent"       ,
                "--addprivateparents" ,
                "--parents",
                "--filetypesfile",
                "--ignorefailed",
                "--skipcontentcheck"};

            string sErrorToken;
            if (!CheckCommandOptions.Check(cla, options, out sErrorToken))
            {
                notifier.NotifyError(sErrorToken);
                return 1;
            }

            string format = cla["--format"];
            string strDefFormatInfo = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMessageAddItemadded);

            // With no "--format", the localized item-added message is used as the default info
            // format.
            string strFormatInfo = FormatString.GetInfoFormatString(format,
                strDefFormatInfo,
                "message", "code");

            string errorformat = cla["--errorformat"];

            // Unlike the info format, no default is given for errors.
            string strFormatError = FormatString.GetInfoFormatString(errorformat,
                null,
                "item", "message");


            List<string> alArgs = new List<string>();
            string arg;
            // Every remaining argument is collected first, so the add receives all paths together
            // and in command-line order.
            while ((arg = cla.ReadArgument()) != null)
            {
                alArgs.Add(arg);
            }

            // With nothing to add, the usage text is printed as an error and the command returns
            // 1.
            if (alArgs.Count == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            bool isVerbose = (cla["--noinfo"] == null);
            bool isSilent = (cla["--silent"] != null);

            // Silent mode clears the per-item format so added items are not reported; "--noinfo"
            // only hides the opening message.
            if (isSilent)
                strFormatInfo = null;

            if (!isSilent && isVerbose)
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageProceedAdd));
            }

            string fileTypesFile = GetFileTypesFile(cla);

            // A file types file that is named but missing stops the command before anything is
            // added.
            if (!string.IsNullOrEmpty(fileTypesFile) && !File.Exists(fileTypesFile))
                throw new CmClientException("FILE_TYPES_FILE_NOT_FOUND", fileTypesFile);

            IList privateFiles;

            AddOptions opts = new AddOptions();
            // Private parent directories are always added, whatever the "--addprivateparents" and
            // "--parents" options say.
            opts.AddPrivateParents = true;
            opts.CheckoutParent = (cla["--coparent"] != null);
            // These two settings are fixed on and are not driven by any option.
            opts.NeedCheckPlatformPath = true;
            opts.Recurse = cla.IsRecursive();
            opts.FileTypesFile = fileTypesFile;
            opts.IgnoreFailed = cla["--ignorefailed"] != null;
            opts.SkipFileTypeContentCheck = cla["--skipcontentcheck"] != null;
            opts.SearchForPrivatePaths = true;
            // When wildcard arguments are present, ignored items are skipped rather than added.
            opts.SkipIgnored = cla.GetWildCardArguments().Count > 0;

            AddCmdImpl addCmd = new AddCmdImpl(notifier);
            // Format strings are set before Add so each item is reported with them during the add.
            addCmd.SetFormatStrings(strFormatInfo, strFormatError);

            WkAddResult result = addCmd.Add(alArgs.ToArray(), opts, out privateFiles);

            // A null result ends the command with 1 and skips both the ignored-error report and
            // the trigger check.
            if (result == null)
                return 1;

            // Skipped errors are printed only when "--ignorefailed" was given.
            if (opts.IgnoreFailed && result.SkippedErrors.Count > 0)
                NotifyIgnoredErrors(notifier, result.SkippedErrors);

            // The trigger check comes after the ignored errors so those are still printed when the
            // trigger exception is thrown.
            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;

            return 0;
        }

        /// <summary>
        /// Prints one error line per skipped item, filling the localized format with the item path
        /// and then the error message.
        /// </summary>
        static void NotifyIgnoredErrors(ICmdNotifier notifier, List<ItemError> errors)
        {
            string errFormat = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMessageAddIgnoredError);
            foreach (ItemError error in errors)
            {
                string message = string.Format(errFormat, error.Path, error.Error.Message);
                notifier.NotifyError(message);
            }
        }

        /// <summary>
        /// A relative path is made absolute against the current directory; empty or missing values
        /// come back unchanged.
        /// </summary>
        static string GetFileTypesFile(CommandLineArguments cla)
        {
            // Example: "types.txt" given while the current directory is C:\wk becomes
            // C:\wk\types.txt before Execute checks that it exists.
            string fileTypesFile = cla["--filetypesfile"];
            if (!string.IsNullOrEmpty(fileTypesFile))
                return Path.GetFullPath(fileTypesFile);

            return fileTypesFile;
        }
    }
}
