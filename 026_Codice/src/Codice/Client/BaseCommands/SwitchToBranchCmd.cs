/*
 * Implements the console command that moves a workspace to a branch, label, changeset or
 * shelveset. Execute validates options, resolves the workspace and repository, builds
 * SwitchOptions and sets up the pending-changes and shelve questioners. It then runs Switch either
 * directly or under a CmThreadWaiter that prints progress. Switch picks the target kind and
 * resolves it from spec text; each resolver may replace the RepositoryInfo passed by ref when the
 * spec names another repository. SwitchToBranchCmdImpl performs the selector change and update,
 * and the exit code is 1 when the result reports errors.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Common.EventTracking;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class SwitchToBranchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_SWITCH_TO_BRANCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_SWITCH_TO_BRANCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_SWITCH_TO_BRANCH");
        }

        /// <summary>
        /// Drops plain messages once Execute has set mbIsSilent from the update flags. Messages
        /// sent before that point still pass through.
        /// </summary>
        public override void NotifyMessage(string msg, bool isMachineReadable)
        {
            if (mbIsSilent)
                return;

            base.NotifyMessage(msg, isMachineReadable);
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string errMsg;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out errMsg))
            {
                notifier.NotifyError(errMsg);
                return 1;
            }

            // The separators are set before ReadMachineReadableOptions runs, so machine-readable
            // output uses the same separators as the update command.
            SetMachineReadableSeparators(
                        UpdateWorkspaceCmd.START_SEPARATOR,
                        UpdateWorkspaceCmd.FIELD_SEPARATOR,
                        UpdateWorkspaceCmd.END_SEPARATOR);

            ReadMachineReadableOptions(cla);

            string path = GetWorkspacePath(cla);

            // A path outside any workspace yields null here, and the command stops with an
            // ISNOT_WK exception rather than an exit code.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path, false);

            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            // This can be null, because GetRepInfo logs and swallows failures. Later resolvers use
            // it only as the default when a spec names no repository.
            RepositoryInfo repInfo = GetRepInfo(cla, path);

            SwitchOptions switchOps = BuildSwitchOptionsFromArguments(cla);
            // Example: --label=L --changeset=5, or no target at all, prints the usage text and
            // returns 1.
            if (!switchOps.AreValidOptions())
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            XmlOutputConfig xmlConfig = GetXmlOutputConfig(cla);

            UpdateFlags updFlags = UpdateFlagsReader.GetUpdateFlagsFromArguments(cla);
            // AvoidCheckChanged is always added on top of whatever update flags the user passed.
            updFlags |= UpdateFlags.AvoidCheckChanged;

            mbIsSilent = UpdateFlagsReader.IsSilent(updFlags);

            // Ignoring questions also suppresses the pending-changes warning. The shelve prompt,
            // however, is skipped only by the ignore-questions flag.
            bool bIgnorePendingChangesWarning = KnownCommandOptions.SkipInterative.IsIgnorePendingChangesWarningSet(cla);
            bool bIgnoreQuestions = KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla);

            CliContinueWithPendingQuestioner questioner = new CliContinueWithPendingQuestioner(
                GetConsolePrinter(), GetConsoleReader(),
                bIgnorePendingChangesWarning || bIgnoreQuestions);

            CliShelvePendingChangesQuestioner shelveQuestioner = new CliShelvePendingChangesQuestioner(
                GetConsolePrinter(), GetConsoleReader(), bIgnoreQuestions);

            CliShelveBeforeSwitchOperations shelveOperations = new CliShelveBeforeSwitchOperations(this);

            IUpdateResult updResult;

            // Both paths return 1 when the update result has errors and 0 otherwise. Only the
            // progress path feeds an UpdateNotifier into Switch.
            if (ShouldProgressBeShown(cla, IsOutputRedirected, updFlags))
            {
                updResult = SwitchWithProgress(
                    notifier,
                    repInfo,
                    wkInfo,
                    switchOps,
                    xmlConfig,
                    updFlags,
                    questioner,
                    shelveQuestioner,
                    shelveOperations);

                return updResult.HasErrors() ? 1 : 0;
            }

            updResult = Switch(
                repInfo,
                wkInfo,
                switchOps,
                xmlConfig,
                updFlags,
                questioner,
                shelveQuestioner,
                shelveOperations,
                null);

            return updResult.HasErrors() ? 1 : 0;
        }

        /// <summary>
        /// Runs Switch inside a CmThreadWaiter, with an UpdateNotifier that collects progress. The
        /// first delegate stores the result in a captured local, and the other two print progress
        /// built from the workspace path and that notifier.
        /// </summary>
        IUpdateResult SwitchWithProgress(
            ICmdNotifier notifier,
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            SwitchOptions switchOps,
            XmlOutputConfig xmlConfig,
            UpdateFlags updFlags,
            CliContinueWithPendingQuestioner questioner,
            CliShelvePendingChangesQuestioner shelveQuestioner,
            CliShelveBeforeSwitchOperations shelveOperations)
        {
            IUpdateResult result = null;

            UpdateNotifier updateNotifier = new UpdateNotifier();

            CmThreadWaiter waiter = new CmThreadWaiter();

            waiter.Execute(
                delegate
                {
                    result = Switch(
                        repInfo,
                        wkInfo,
                        switchOps,
                        xmlConfig,
                        updFlags,
                        questioner,
                        shelveQuestioner,
                        shelveOperations,
                        updateNotifier);
                },
                delegate
                {
                    string progressMsg =
                        UpdateProgressBuilder.GetProgress(wkInfo.ClientPath, updateNotifier);

                    // The leading \r returns the cursor to the start of the line, so each progress
                    // text overwrites the previous one.
                    notifier.NotifyMessageWrite("\r" + progressMsg);
                    notifier.NotifyMessage("\r");

                    // Rethrowing the exception the waiter recorded keeps a failure inside Switch
                    // from being lost while result is still null.
                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate
                {
                    string progressMsg = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);

                    // An empty progress text writes nothing, which leaves the previous progress
                    // line on screen.
                    if (string.IsNullOrEmpty(progressMsg))
                        return;

                    notifier.NotifyMessageWrite("\r" + progressMsg);
                });

            return result;
        }

        /// <summary>
        /// Parses the branch text, throwing INCORRECT_BR_CLIENT_SPEC when it can't be parsed. It
        /// moves repInfo to the spec's repository when one is named, then resolves the branch. The
        /// caller sees the possibly replaced repInfo through ref.
        /// </summary>
        internal static BranchInfo GetBranchInfo(
            string branch, ref RepositoryInfo repInfo)
        {
            BranchSpec branchSpec = GetBranchSpec(branch);

            repInfo = GetRepInfoFromSpec(branchSpec.repSpec, repInfo);

            SpecResolver specResolver = new SpecResolver(repInfo);

            return (BranchInfo)specResolver.GetObjectInfoFromSpec(branchSpec);
        }

        SwitchOptions BuildSwitchOptionsFromArguments(
            CommandLineArguments cla)
        {
            // ReadArgument takes the positional argument, so a name can come together with --label
            // or --changeset. In that case Switch gives the label, then the changeset, precedence
            // over the name.
            return new SwitchOptions
            {
                Label = cla["--label"],
                Changeset = cla["--changeset"],
                ObjectName = cla.ReadArgument()
            };
        }

        /// <summary>
        /// The order of checks matters: silence wins, then --machinereadable, then
        /// --forcedetailedprogress, and only then redirection. Example: redirected output with
        /// --forcedetailedprogress returns true, but adding --machinereadable makes it false.
        /// </summary>
        static bool ShouldProgressBeShown(
            CommandLineArguments cla,
            bool bIsOutputRedirected,
            UpdateFlags updateFlags)
        {
            if (UpdateFlagsReader.IsSilent(updateFlags))
                return false;

            if (cla["--machinereadable"] != null)
                return false;

            if (cla["--forcedetailedprogress"] != null)
                return true;

            return !bIsOutputRedirected;
        }

        /// <summary>
        /// Builds a fresh implementation for each call and dispatches by precedence: label, then
        /// changeset, then the positional name. updNotifier is null on the path without progress.
        /// </summary>
        IUpdateResult Switch(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            SwitchOptions switchOps,
            XmlOutputConfig xmlConfig,
            UpdateFlags updFlags,
            CliContinueWithPendingQuestioner questioner,
            CliShelvePendingChangesQuestioner shelveQuestioner,
            CliShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier updNotifier)
        {
            SwitchToBranchCmdImpl switchToBranch = BuildSwitchToBranchImpl(
                wkInfo,
                xmlConfig,
                updFlags,
                questioner,
                shelveQuestioner,
                shelveOperations,
                updNotifier);

            if (switchOps.IsLabelSpecified())
                return SwitchToLabel(
                    switchToBranch,
                    repInfo, switchOps.Label);

            if (switchOps.IsChangesetSpecified())
                return SwitchToChangeset(
                    switchToBranch,
                    repInfo, switchOps.Changeset);

            return SwitchToObject(
                switchToBranch,
                repInfo, switchOps.ObjectName);
        }

        IUpdateResult SwitchToLabel(
            SwitchToBranchCmdImpl switchImpl,
            RepositoryInfo repInfo,
            string label)
        {
            // An unparsable label throws from GetMarkerSpec, and a spec that resolves to null
            // throws DOES_NOT_EXIST with the label text.
            MarkerInfo markerInfo = GetMarkerInfo(label, ref repInfo);
            if (markerInfo == null)
                throw new CmException("DOES_NOT_EXIST", label);

            return switchImpl.SwitchToLabel(repInfo, markerInfo);
        }

        IUpdateResult SwitchToChangeset(
            SwitchToBranchCmdImpl switchImpl,
            RepositoryInfo repInfo,
            string changeset)
        {
            ChangesetInfo changesetInfo = GetChangesetInfo(
                changeset, ref repInfo);

            if (changesetInfo == null)
                throw new CmException("DOES_NOT_EXIST", changeset);

            // The owning branch is looked up by id on the repository that was just resolved,
            // because the changeset switch entry needs the branch name as well as the id.
            BranchInfo brInfo = GetBranchInfo(repInfo, changesetInfo.BranchId);
            if (brInfo == null)
                throw new CmException("DOES_NOT_EXIST", changeset);

            return switchImpl.SwitchToChangeset(repInfo, brInfo, changesetInfo);
        }

        /// <summary>
        /// Tries the positional text as a branch, a label, a shelveset and a changeset, in that
        /// order, and switches to the first that resolves. The label and changeset lookups use the
        /// Safe variants, which turn any exception into null so the next kind is tried; the branch
        /// and shelveset lookups are not wrapped. repInfo is passed by ref through each attempt, so
        /// a repository set by one attempt becomes the default for the next.
        /// </summary>
        IUpdateResult SwitchToObject(
            SwitchToBranchCmdImpl switchImpl,
            RepositoryInfo repInfo,
            string objSpecStr)
        {
            BranchInfo brInfo = GetBranchInfo(objSpecStr, ref repInfo);
            if (brInfo != null)
                return switchImpl.SwitchToBranch(repInfo, brInfo);

            MarkerInfo markerInfo = SafeGetMarkerInfo(objSpecStr, ref repInfo);
            if (markerInfo != null)
                return switchImpl.SwitchToLabel(repInfo, markerInfo);

            ChangesetInfo shInfo = GetShelveInfo(objSpecStr, ref repInfo);
            if (shInfo != null)
                return switchImpl.SwitchToShelve(repInfo, shInfo);

            // Only the final changeset attempt ends the chain, throwing DOES_NOT_EXIST with the
            // original text.
            ChangesetInfo changesetInfo = SafeGetChangesetInfo(objSpecStr, ref repInfo);
            if (changesetInfo == null)
                throw new CmException("DOES_NOT_EXIST", objSpecStr);

            BranchInfo changesetBr = GetBranchInfo(repInfo, changesetInfo.BranchId);
            if (changesetBr == null)
                throw new CmException("DOES_NOT_EXIST", objSpecStr);

            return switchImpl.SwitchToChangeset(repInfo, changesetBr, changesetInfo);
        }

        /// <summary>
        /// Uses the server and id of an already resolved repository and parses no spec.
        /// </summary>
        static BranchInfo GetBranchInfo(RepositoryInfo repInfo, long brId)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).GetBranchInfo(repInfo.Id, brId);
        }

        SwitchToBranchCmdImpl BuildSwitchToBranchImpl(
            WorkspaceInfo wkInfo,
            XmlOutputConfig xmlConfig,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier updNotifier)
        {
            // Passing SetSelectorFlags.None means Build creates the pending-changes controller. No
            // format string, progress notifier or merge controller is passed, and this command
            // acts as the command notifier.
            return SwitchToBranchCmdImpl.Build(
                wkInfo, null,
                xmlConfig,
                updFlags,
                SetSelectorFlags.None,
                questioner,
                shelveQuestioner,
                shelveOperations,
                null,
                this,
                updNotifier,
                null);
        }

        static ChangesetInfo GetShelveInfo(
            string objSpecStr, ref RepositoryInfo repInfo)
        {
            SpecGenerator specGenerator = new SpecGenerator(repInfo);

            // A null spec means the text isn't in shelve form, so this attempt returns null and
            // SwitchToObject moves on to the changeset lookup.
            ShelveSpec shelveSpec = specGenerator.GenShelveSpec(true, objSpecStr);

            if (shelveSpec == null)
                return null;

            SpecResolver specResolver = new SpecResolver(repInfo);
            return specResolver.ResolveShelveSpec(shelveSpec);
        }

        MarkerInfo SafeGetMarkerInfo(string label, ref RepositoryInfo repInfo)
        {
            try
            {
                // The catch takes every exception, including INCORRECT_LB_CLIENT_SPEC from
                // parsing, logs a warning and returns null.
                return GetMarkerInfo(label, ref repInfo);
            }
            catch
            {
                // RFC 4930: ignore errors, as we might want to switch to other things like branches, changesets, shelvesets...
                mLog.WarnFormat("Label not found: {0}.", label);
                return null;
            }
        }

        MarkerInfo GetMarkerInfo(string label, ref RepositoryInfo repInfo)
        {
            MarkerSpec spec = GetMarkerSpec(label);

            // repInfo is replaced only when the spec names a repository; otherwise the current
            // one, even null, is kept.
            repInfo = GetRepInfoFromSpec(spec.repSpec, repInfo);

            SpecResolver specResolver = new SpecResolver(repInfo);

            return (MarkerInfo)specResolver.GetObjectInfoFromSpec(spec);
        }

        MarkerSpec GetMarkerSpec(string label)
        {
            // Parsing needs no repository; the spec's repository is applied afterwards in
            // GetMarkerInfo.
            MarkerSpec spec = new SpecGenerator().GenMarkerSpec(false, label);

            if (spec == null)
            {
                throw new CmException("INCORRECT_LB_CLIENT_SPEC", label);
            }

            return spec;
        }

        ChangesetInfo SafeGetChangesetInfo(string changeset, ref RepositoryInfo repInfo)
        {
            try
            {
                // As with labels, every exception, including INCORRECT_CS_CLIENT_SPEC, becomes a
                // logged warning and a null result.
                return GetChangesetInfo(changeset, ref repInfo);
            }
            catch
            {
                // RFC 4930: ignore errors, as we might want to switch to other things like branches, labels, shelvesets...
                mLog.WarnFormat("Changeset not found: {0}.", changeset);
                return null;
            }
        }

        ChangesetInfo GetChangesetInfo(string changeset, ref RepositoryInfo repInfo)
        {
            ChangesetSpec spec = GetChangesetSpec(changeset);

            // The same repository rule as for labels applies: the current repInfo is kept unless
            // the spec names a repository.
            repInfo = GetRepInfoFromSpec(spec.repSpec, repInfo);

            SpecResolver specResolver = new SpecResolver(repInfo);

            return (ChangesetInfo)specResolver.GetObjectInfoFromSpec(spec);
        }

        ChangesetSpec GetChangesetSpec(string changeset)
        {
            ChangesetSpec spec = new SpecGenerator().GenChangesetSpec(false, changeset);

            if (spec == null)
            {
                throw new CmException("INCORRECT_CS_CLIENT_SPEC", changeset);
            }

            return spec;
        }

        static BranchSpec GetBranchSpec(string branchSpec)
        {
            BranchSpec spec = new SpecGenerator().GenBranchSpec(false, branchSpec);

            if (spec == null)
            {
                throw new CmException("INCORRECT_BR_CLIENT_SPEC", branchSpec);
            }

            return spec;
        }

        RepositoryInfo GetRepInfo(CommandLineArguments cla, string path)
        {
            // --repository takes priority over -repository. Without either, the repository comes
            // from the workspace path.
            string repSpec =
                cla["--repository"] != null ?
                    cla["--repository"] : cla["-repository"];

            try
            {
                if (repSpec == null)
                    return BaseConsoleCmd.GetRepositoryFromPath(path);

                return BuildBaseCommands().GetRepositoryInfo(repSpec);
            }
            catch (Exception ex)
            {
                // Failures are logged and turned into null. The command then continues and relies
                // on repositories named in the target specs.
                mLog.ErrorFormat("{0} - will continue - {1}", ex.Message, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Resolves a new RepositoryInfo only when the spec names a repository and there is no
        /// default or the default is a different one. Example: a spec naming the workspace's
        /// current repository returns the default unchanged. A spec with no repository returns the
        /// default even when that default is null.
        /// </summary>
        static RepositoryInfo GetRepInfoFromSpec(RepositorySpec repSpec, RepositoryInfo defaultRepInfo)
        {
            if (repSpec == null)
                return defaultRepInfo;

            if (defaultRepInfo == null || !repSpec.EqualsToRepInfo(defaultRepInfo))
            {
                return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            }

            return defaultRepInfo;
        }

        static List<string> GetOptions()
        {
            // Both spellings are accepted for the repository option (--repository, -repository)
            // and the workspace option (--workspace, -wk).
            List<string> result = new List<string>
            {
                "--label", "--changeset", "--repository", "-repository", "--workspace", "-wk",
                "--forcedetailedprogress"
            };

            KnownCommandOptions.Update.Add(result);
            KnownCommandOptions.MachineReadable.Add(result);
            KnownCommandOptions.SkipInterative.Add(result);

            return result;
        }

        /// <summary>
        /// Set in Execute from the update flags and read by NotifyMessage. It stays false until
        /// then.
        /// </summary>
        bool mbIsSilent;

        static readonly ILog mLog = LogManager.GetLogger("SwitchToBranch");
    }
}
