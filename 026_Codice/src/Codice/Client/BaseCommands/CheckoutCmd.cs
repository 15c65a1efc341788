/*
 * Checks out workspace items, both as a console command and through an implementation class that
 * runs triggers and the server operation. CheckoutCmd turns options into output formats and
 * CheckoutModifiers, calls the base commands' CheckOut and prints one line per checked-out node
 * plus any skipped errors. CheckoutCmdImpl.CheckOut works in a fixed order: it normalizes and
 * filters the input paths and runs the "before" client checkout triggers. Then it calls the
 * operations handler, clears read-only attributes on checked-out files and runs the "after"
 * triggers. With IgnoreFailed, failures per path during input checking and disk adjustment are
 * collected as skipped errors instead of aborting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.BaseCommands.TubeClient;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Interfaces;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Client.Commands.Mount;
using Codice.Client.Common.EventTracking;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands
{
    public class CheckoutCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKOUT");
        }
        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_CHECKOUT");
        }
        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_CHECKOUT");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // check op
            List<string> expectedOptions = new List<string> {
                    "--format",
                    "--resultformat",
                    "--coparent",
                    "--noinfo",
                    "--silent",
                    "--symlink",
                    "-R",
                    "-r",
                    "--recursive",
                    "--ignorefailed" };

            KnownCommandOptions.MachineReadable.Add(expectedOptions);

            string message;
            if (!CheckCommandOptions.Check(cla, expectedOptions, out message))
            {
                notifier.NotifyError(message);
                return 1;
            }

            // The message format comes from --format and falls back to the localized "item checked
            // out" text. Checkout formats it with the node name as argument {0}.
            string outputMsgFormat = FormatString.GetInfoFormatString(
                cla["--format"],
                    BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageItemcheckout), "message");

            // The result format defaults to "{0}". Checkout fills it with an empty message and
            // code 0, so with the default it adds nothing to each line.
            string outputTokenFormat = FormatString.GetInfoFormatString(
                cla["--resultformat"],
                "{0}", "message", "code");

            // check cla
            string[] itemNames = cla.GetPathsFromArguments();
            // GetPathsFromArguments consumes the positional arguments, so a read count of zero
            // means no path was given.
            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            ReadMachineReadableOptions(cla);

            // check info
            bool bNoInfo = (cla["--noinfo"] == null);

            // check silent
            bool bBeSilent = (cla["--silent"] != null);

            var options = CheckoutModifiers.None;
            if (cla["--symlink"] != null)
                options |= CheckoutModifiers.ProcessSymlinks;

            if (cla["--ignorefailed"] != null)
                options |= CheckoutModifiers.IgnoreFailed;

            // Silent mode reaches Checkout as a null message format, which makes it skip all
            // per-item and skipped-error output.
            if (bBeSilent)
            {
                outputMsgFormat = null;
            }
            // bNoInfo is true when --noinfo was not given, so the "proceeding" message appears
            // unless either --noinfo or --silent is set.
            if (!bBeSilent && bNoInfo)
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageProceedCheckout));
            }

            // excute command
            int coResult = Checkout(
                notifier, itemNames, outputMsgFormat, outputTokenFormat, options);

            return coResult == 0 ? 0 : 1;
        }

        /// <summary>
        /// Only CmException is turned into an error message and a result of 1 here; exceptions of
        /// any other type propagate to the caller.
        /// </summary>
        static int Checkout(
            ICmdNotifier notifier, string[] itemNames, string outputFormat, string resultFormat,
            CheckoutModifiers options)
        {
            IBaseCommands baseCommands = new BaseCommandsImpl();

            try
            {
                WkCheckoutResult coResult = baseCommands.CheckOut(itemNames, options);

                if (outputFormat == null)
                {
                    // Even in silent mode, a failed after-trigger still surfaces as an exception,
                    // although nothing else is printed.
                    if (coResult.HasTriggerFailed)
                        throw coResult.AfterTriggerException;
                    return 0;
                }

                // Each line is the formatted message followed by the formatted result. With format
                // "Item {0} checked out" and the default result "{0}", node "src/a.cs" prints
                // "Item src/a.cs checked out".
                foreach (WorkspaceTreeNode wkNode in coResult.WkNodes)
                {
                    string outputMessage = string.Format(outputFormat, wkNode.Name);
                    string outputResult = string.Format(resultFormat, String.Empty, 0);
                    string output = outputMessage + outputResult;
                    notifier.NotifyRawMessage(output, wkNode.Name, String.Empty, 0);
                }

                // Skipped errors are reported after the successes, each with code 1, but the
                // method still returns 0 for them.
                foreach (ItemError item in coResult.SkippedErrors)
                {
                    notifier.NotifyRawError(item.Error.Message, item.Path, item.Error.Message, 1);
                }

                // The after-trigger failure is raised only after all output is written, so the
                // user still sees what was checked out.
                if (coResult.HasTriggerFailed)
                    throw coResult.AfterTriggerException;

                return 0;
            }
            catch (CmException e)
            {
                notifier.NotifyError(e.Message);
                return 1;
            }
        }
    }

    internal class CheckoutCmdImpl : CmdImpl
    {
        #region interface

        public CheckoutCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Input is validated before the "before" triggers, so the triggers see normalized,
        /// deduplicated, non-cloaked paths. Skipped input errors are merged into the result after
        /// the server call. The "after" triggers receive only the paths that were actually checked
        /// out. A CmAfterTriggerException from them is stored in the result rather than thrown. A
        /// non-null author makes DoCheckOut run under that identity.
        /// </summary>
        internal WkCheckoutResult CheckOut(
            string[] paths, SEID author, CheckoutModifiers options)
        {
            List<ItemError> skippedErrors = new List<ItemError>();
            string[] pathsFixed = CheckInput(paths, options, skippedErrors);

            // SkipTriggersExecution suppresses both trigger phases; the early return further down
            // covers the "after" phase.
            if (!IsFlagSet(options, CheckoutModifiers.SkipTriggersExecution))
            {
                TriggerManager.RunCheckOutTriggers(
                    EnumTriggerType.clientcheckout,
                    EnumTriggerEventType.before,
                    string.Empty,
                    pathsFixed);
            }

            WkCheckoutResult result = DoCheckOut(pathsFixed, author, options);

            if (skippedErrors.Count > 0)
                result.SkippedErrors.AddRange(skippedErrors);

            if (IsFlagSet(options, CheckoutModifiers.SkipTriggersExecution))
                return result;

            try
            {
                TriggerManager.RunCheckOutTriggers(
                    EnumTriggerType.clientcheckout,
                    EnumTriggerEventType.after,
                    string.Empty,
                    GetCheckedOutPaths(result));
            }
            catch(CmAfterTriggerException ex)
            {
                result.AddTriggerMsg(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list rather than null for a null result, so the list can go straight to
        /// the trigger runner.
        /// </summary>
        internal static IList<string> GetCheckedOutPaths(WkCheckoutResult coResult)
        {
            IList<string> paths = new List<string>();

            if (coResult == null)
                return paths;

            foreach (WorkspaceTreeNode wkNode in coResult.WkNodes)
                paths.Add(wkNode.Name);

            return paths;
        }

        /// <summary>
        /// True only when every bit of option is also set in options, so for a combined flag all of
        /// its bits must be present.
        /// </summary>
        internal static bool IsOptionEnabled(
            CheckoutModifiers option, CheckoutModifiers options)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// Turns an exclusive-checkout conflict into an exception whose message lists each
        /// conflicting checkout on its own line. The long form, with workspace name and machine, is
        /// used when workspace info is known. The short form, with only path and owner, is used
        /// when only the path is known. Otherwise just the line break is added. Other exceptions
        /// pass through unchanged.
        /// </summary>
        internal static WkCheckoutResult RunCheckout(
            string[] paths, OpCheckoutOptions options, IOperationsHandler opHandler)
        {
            try
            {
                return opHandler.OpCheckout(paths, options);
            }
            catch (CmCheckoutExclusiveException excp)
            {
                StringBuilder CheckoutExclusiveError = new StringBuilder();
                CheckoutExclusiveError.Append(excp.Message);

                IList coInfos = excp.GetRevisionCheckouts();
                if (coInfos != null)
                {
                    foreach (RevisionCheckoutInfo coInfo in coInfos)
                    {
                        CheckoutExclusiveError.Append("\r\n");
                        if (coInfo.wkInfo != null)
                        {
                            CheckoutExclusiveError.AppendFormat(
                                 BaseCommandsLocalization.GetString(
                                     BaseCommandsLocalization.Name.ExclusiveCheckoutDetail),
                                     coInfo.wkPath,
                                     UserInfo.Get().GetNameFromSeidOnDefaultServer(coInfo.revInfo.Owner),
                                     coInfo.wkInfo.Name,
                                     coInfo.wkInfo.ClientMachine);
                        }
                        else if (coInfo.wkPath != null)
                        {
                            CheckoutExclusiveError.AppendFormat(
                                 BaseCommandsLocalization.GetString(
                                     BaseCommandsLocalization.Name.ExclusiveCheckoutDetailShort),
                                     coInfo.wkPath,
                                     UserInfo.Get().GetNameFromSeidOnDefaultServer(coInfo.revInfo.Owner));
                        }
                    }
                }

                // The rethrown type is System.Exception rather than CmException, so handlers that
                // catch only CmException let it pass.
                throw new Exception(CheckoutExclusiveError.ToString()); 
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Only SkipLock, SkipUnderModifiableXlinkCheck and IgnoreFailed are carried into the
        /// server operation. The other modifiers used in this class, such as input checks, cloaked
        /// check, symlinks and triggers, act only on the client side.
        /// </summary>
        static OpCheckoutOptions GetOpCheckoutOptions(CheckoutModifiers options)
        {
            OpCheckoutOptions opts = OpCheckoutOptions.None;
            if (IsOptionEnabled(CheckoutModifiers.SkipLock, options))
                opts |= OpCheckoutOptions.SkipLock;
            if (IsOptionEnabled(CheckoutModifiers.SkipUnderModifiableXlinkCheck, options))
                opts |= OpCheckoutOptions.SkipUnderModifiableXlinkCheck;
            if (IsOptionEnabled(CheckoutModifiers.IgnoreFailed, options))
                opts |= OpCheckoutOptions.IgnoreFailed;
            return opts;
        }

        /// <summary>
        /// With an author, the current call context is switched to import mode and its credentials
        /// are forced to that author under the configured working mode before the server call.
        /// Nothing here restores them afterwards.
        /// </summary>
        WkCheckoutResult DoCheckOut(
            string[] paths, SEID author, CheckoutModifiers options)
        {
            if (author != null)
            {
                CmCallContext.Current.SetImportCtx();

                CmCallContext.Current.ForceSetCredentials(
                    new Credentials(author,
                    ClientConfig.Get().GetSEIDWorkingMode()));
            }

            WkCheckoutResult wkCheckoutResult = RunCheckout(
                paths,
                GetOpCheckoutOptions(options),
                CmConnection.Get().GetOperationsHandler());

            // Files are made writable only after the server operation has returned a result.
            AdjustFilesOnDisk(wkCheckoutResult, options);
            return wkCheckoutResult;
        }

        /// <summary>
        /// Normalizes each path, resolving it as a symlink path when ProcessSymlinks is set. It
        /// then drops duplicates, fails on paths that are not on disk and silently drops cloaked
        /// ones. With SkipInputChecks the input array is returned as it came, with no normalization
        /// at all.
        /// </summary>
        string[] CheckInput(string[] paths,
            CheckoutModifiers options,
            IList<ItemError> skippedErrors)
        {
            if (IsOptionEnabled(CheckoutModifiers.SkipInputChecks, options))
                return paths;

            List<string> result = new List<string>();
            Dictionary<string, object> checkedInput = new Dictionary<string, object>();

            bool processSymlinks = IsOptionEnabled(CheckoutModifiers.ProcessSymlinks, options);
            bool checkCloaked = !IsOptionEnabled(CheckoutModifiers.SkipCloakedCheck, options);

            CloakedFilesFilter cloakedFilesFilter = checkCloaked ?
                new CloakedFilesFilter(Config.GlobalConfig.Instance, true) : null;

            foreach (string path in paths)
            {
                try
                {
                    string pathFixed = processSymlinks
                        ? Platform.GetSymLinkPath(path) : Platform.GetPath(path);

                    symlinkLog.DebugFormat("Checkinput: {0} path {1}", path, pathFixed);

                    // Duplicates are detected after normalization, so two spellings of the same
                    // path are checked out once. The key is recorded before the existence check,
                    // so a repeated missing path reports its error only once.
                    if (checkedInput.ContainsKey(pathFixed))
                        continue;

                    checkedInput.Add(pathFixed, null);

                    if (!BaseServices.IsOnDisk(pathFixed))
                        throw new CmException(
                            "CMD_GENERIC_ITEMDOESNOTEXIST", pathFixed);

                    // Cloaked paths are dropped without any error and are not added to
                    // skippedErrors.
                    if (checkCloaked && cloakedFilesFilter.IsCloaked(pathFixed))
                        continue;

                    result.Add(pathFixed);
                }
                catch (Exception ex)
                { 
                    // Without IgnoreFailed, the first bad path aborts the whole checkout before
                    // any trigger runs. With it, the error is recorded against the original,
                    // unnormalized path.
                    if (!IsOptionEnabled(CheckoutModifiers.IgnoreFailed, options))
                        throw;

                    skippedErrors.Add(new ItemError(path, ex));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only text and binary file nodes are made non-read-only. Other revision types and nodes
        /// without revision info are skipped.
        /// </summary>
        void AdjustFilesOnDisk(WkCheckoutResult coResult, CheckoutModifiers options)
        {
            foreach (WorkspaceTreeNode wkNode in coResult.WkNodes)
            {
                try
                {
                    if (!IsFile(wkNode))
                        continue;

                    BaseServices.SetNonReadOnlyAttributes(wkNode.Name);
                }
                catch (Exception ex)
                {
                    // This is the same IgnoreFailed rule as the input checks, but the server
                    // checkout has already happened. A throw here leaves earlier files writable
                    // and the remaining files unadjusted.
                    if (!IsOptionEnabled(CheckoutModifiers.IgnoreFailed, options))
                        throw;

                    coResult.SkippedErrors.Add(new ItemError(wkNode.Name, ex));
                }
            }
        }

        bool IsFile(WorkspaceTreeNode wkNode)
        {
            if (wkNode == null || wkNode.RevInfo == null)
                return false;

            return wkNode.RevInfo.Type == EnumRevisionType.enTextFile ||
                wkNode.RevInfo.Type == EnumRevisionType.enBinaryFile;
        }

        /// <summary>
        /// Performs the same test as IsOptionEnabled with the arguments in the opposite order, so
        /// check the order when calling either one.
        /// </summary>
        static bool IsFlagSet(CheckoutModifiers allModifiers, CheckoutModifiers modifier)
        {
            return (allModifiers & modifier) == modifier;
        }

        /// <summary>
        /// Logger named "Symlink", used for the debug trace of path normalization in CheckInput.
        /// </summary>
        static readonly ILog symlinkLog = LogManager.GetLogger("Symlink");
        #endregion
    }

}
