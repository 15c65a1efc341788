/*
 * Creates a workspace from the command line. It checks the allowed options, reads name, path and
 * repository by position, and then takes one of three routes: a dynamic workspace, a regular
 * workspace from a repository's sample selector, or a regular workspace from a selector file or
 * the interactive editor. Each route reports through the notifier and returns 0 on success or 1 on
 * failure, turning a CmException into an error message. The CmException for a repository spec that
 * can't be parsed in the single-argument form is not caught here and goes to the caller.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Common.Specs.Generators;
using Codice.CM.Common;


namespace Codice.Client.BaseCommands
{
    public class WorkspaceCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            // Any option outside this list makes the check fail, and its message is reported with
            // exit code 1.
            string[] authorizedOptions = { "--repository", "--selector", "--dynamic", "--tree", "--network", "--cloudwksamemachinesupport" };

            string message;

            if (!CheckCommandOptions.Check(cla, authorizedOptions, out message))
            {
                notifier.NotifyError(message);
                return 1;
            }

            bool bIsDynamicWk;
            // A dynamic workspace needs both --dynamic and a non-empty --tree; either one alone is
            // rejected.
            if (!CheckDynamicWorkspaceOptions(cla, out bIsDynamicWk))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageMkworkspaceDynamicRequiredParams));
                return 1;
            }

            // Name, path and repository are read by position; a fourth argument, if present, is
            // read and discarded.
            string wkName = cla.ReadArgument();
            string wkPath = cla.ReadArgument();
            string wkRepository = cla.ReadArgument();
            cla.ReadArgument();

            if (string.IsNullOrEmpty(wkName))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A name with this prefix makes the workspace dynamic even without --dynamic.
            if (wkName.StartsWith("nwk:"))
                bIsDynamicWk = true;

            // With only one argument it is taken as a repository spec; example: a repository named
            // "a/b" gives both the workspace name and the directory "a_b".
            if (!bIsDynamicWk && string.IsNullOrEmpty(wkPath))
            {
                //in case the repspec is short, e.g. rep@server
                wkRepository = wkName;
                RepositorySpec repSpec = RepositorySpecGenerator.Gen(false, wkRepository, null);
                if (repSpec == null)
                    throw new CmException("INCORRECT_REP_CLIENT_SPEC", new object[] { wkRepository });

                wkName = repSpec.Name.Replace('/', '_');
                wkPath = wkName;
            }

            // Reached when a dynamic workspace has no path, because the single-argument form above
            // only applies to regular workspaces.
            if (string.IsNullOrEmpty(wkPath))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A repository given by position wins over --repository.
            if (string.IsNullOrEmpty(wkRepository))
                wkRepository = cla["--repository"];

            if (bIsDynamicWk)
            {
                // Dynamic creation ignores the repository and selector; the presence of --network
                // alone sets the cloud flag.
                return CreateDynamicWorkspace(
                    wkPath, wkName, cla["--tree"],
                    cla["--network"] != null, cla["--cloudwksamemachinesupport"] != null);
            }

            // When a repository is known, its sample selector is used and --selector is ignored.
            if (!string.IsNullOrEmpty(wkRepository))
                return CreateRegularWorkspaceFromRepository(notifier, wkPath, wkName, wkRepository);

            string selector = null;
            string selectorFile = cla["--selector"];
            if (selectorFile != null)
            {
                // A --selector with a file reads that file, and an empty --selector opens the
                // editor; with no repository and no --selector, a null selector is passed on.
                selector = ReadSelector(this, selectorFile);
                if (string.IsNullOrEmpty(selector))
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MessageSelectorNotSet));
                    return 1;
                }
            }

            return CreateRegularWorkspaceFromSelector(notifier, wkPath, wkName, selector);
        }

        int CreateDynamicWorkspace(
            string wkPath, string wkName, string tree,
            bool bIsCloudWorkspace, bool bSameMachineSupport)
        {
            try
            {
                MkWkCmdImpl mkWkCmd = new MkWkCmdImpl(this);

                WorkspaceInfo wkInfo = mkWkCmd.MkDynamicWorkspace(wkPath, wkName, tree, bIsCloudWorkspace, bSameMachineSupport);
                if (wkInfo == null)
                {
                    NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorWkNotCreatedOnServer));
                    return 1;
                }

                NotifyMessage(string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageMkworkspaceCorrectlycreated),
                    wkInfo.Name));

                NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageMkworkspaceDynamicWaitToMount));

                // Waits up to 30 seconds for the mount; any CmException from creating or waiting
                // is reported below, with exit code 1.
                TimeSpan timeout = TimeSpan.FromSeconds(30);
                CmConnection.Get().GetWorkspaceHandler().WaitUntilDynamicWorkspaceIsMounted(wkInfo, timeout);

                NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageMkworkspaceDynamicMounted));
                return 0;
            }
            catch (CmException ex)
            {
                NotifyError(ex.Message);
            }

            return 1;
        }

        static int CreateRegularWorkspaceFromRepository(
            ICmdNotifier notifier, string wkPath, string wkName, string wkRepository)
        {
            try
            {
                // GetSampleSelector is called inside the try, so a CmException from it is reported
                // as well.
                return CreateRegularWorkspaceFromSelector(
                    notifier, wkPath, wkName, SelectorBuilder.GetSampleSelector(wkRepository));
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return 1;
            }
        }

        static int CreateRegularWorkspaceFromSelector(
            ICmdNotifier notifier, string wkPath, string wkName, string selector)
        {
            try
            {
                MkWkCmdImpl mkWkCmd = new MkWkCmdImpl(notifier);

                WorkspaceInfo wkInfo = mkWkCmd.MkWorkspace(wkPath, wkName, selector);
                if (wkInfo != null)
                {
                    notifier.NotifyMessage(string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMessageMkworkspaceCorrectlycreated),
                        wkInfo.Name));

                    return 0;
                }

                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdErrorWkNotCreatedOnServer));
                return 1;
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return 1;
            }
        }

        static string ReadSelector(ICmdNotifier notifier, string selectorFile)
        {
            // A non-empty value is a file path; an empty value opens the editor with no starting
            // selector.
            if (selectorFile != string.Empty)
                return SelectorBuilder.GetSelectorFromFile(selectorFile);

            SelectorEditor editor = new SelectorEditor(notifier);
            return editor.EditSelector(null);
        }

        static bool CheckDynamicWorkspaceOptions(CommandLineArguments cla, out bool bIsDynamic)
        {
            bIsDynamic = false;

            // Neither option means a regular workspace, which is allowed.
            if (cla["--dynamic"] == null && cla["--tree"] == null)
                return true;

            if (cla["--dynamic"] != null && !string.IsNullOrEmpty(cla["--tree"]))
            {
                bIsDynamic = true;
                return true;
            }

            return false;
        }
    }
}
