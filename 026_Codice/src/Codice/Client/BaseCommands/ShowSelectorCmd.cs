/*
 * Prints the selector of a workspace, found from a path argument or from the current directory.
 * Execute announces the workspace name and then prints the stored selector text as it is. With
 * --equivalent it instead asks the selector handler for a parsed WorkspaceSelector and renders it
 * with WriteTextFromWorkspaceSelector. That writer is protected so that ManipulateSelectorCmd can
 * print a selector it has changed in the same layout.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShowSelectorCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWSELECTOR");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWSELECTOR");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWSELECTOR");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            var validOptions = new string[] {
                "--equivalent"
            };

            string strError;
            if (!CheckCommandOptions.Check(cla, validOptions, out strError))
            {
                notifier.NotifyError(strError);
                return 1;
            }

            string path = cla.ReadArgument();

            // When no path argument is given, the workspace is looked up from the current
            // directory.
            if (cla.ArgumentReadCount() == 0)
            {
                path = Codice.Client.Common.Platform.GetPath(CurrentDirectory.Get());
            }

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(wkHandler, path);

            // A path outside any workspace throws with the "ISNOT_WK" code instead of returning 1.
            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMessageUsedSelector,
                wkInfo.Name));

            bool equivalent = cla["--equivalent"] != null;

            ISelectorHandler sh = CmConnection.Get().GetSelectorHandler();
            string wkSelectorText = sh.GetSelectorText(wkInfo);

            // Unlike ManipulateSelectorCmd, a missing selector is sent as a normal message, though
            // the command still returns 1.
            if (wkSelectorText == null)
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageShowselectorNoselector));
                return 1;
            }

            // The plain path prints the stored text and never builds a WorkspaceSelector.
            if (!equivalent)
            {
                notifier.NotifyMessage(wkSelectorText);
            }
            else
            {
                WorkspaceSelector wkSelector = sh.GetSelector(wkInfo, equivalent);
                WriteTextFromWorkspaceSelector(wkSelector);
            }

            notifier.NotifyMessage(string.Empty);

            return 0;
        }

        /// <summary>
        /// Rebuilds selector text from the parsed object. Each repository gets a rep line, and each
        /// item under it gets a path line indented two spaces. A branch rule is written as a line
        /// indented four spaces, followed by its revno, changeset and cutinheritance parts when
        /// they are set. Label, co and shelve lines come after it, and each item and each
        /// repository is followed by a blank line.
        /// </summary>
        protected void WriteTextFromWorkspaceSelector(WorkspaceSelector selector)
        {
            foreach (RepositorySelector repSelector in selector.Selectors)
            {
                // When there is no mount, the empty string leaves a trailing space after the
                // quoted repository name.
                NotifyMessage(string.Format("rep \"{0}\" {1}",
                            repSelector.name,
                            repSelector.mount != null ?
                                string.Format("mount \"{0}\"", repSelector.mount) :
                                string.Empty));

                foreach (ItemSelector item in repSelector.items)
                {
                    // Only a non-recursive item gets a keyword; recursive items print no flag.
                    NotifyMessage(string.Format("  path \"{0}\" {1}",
                        item.path, !item.recursive ? "norecursive" : string.Empty));

                    if (item.branch != null)
                    {
                        // The branch rule is written in pieces with NotifyMessageWrite: br first,
                        // then revno, changeset and cutinheritance, each only when it is not null.
                        NotifyMessageWrite(string.Format("    br \"{0}\"",
                            item.branch.name));

                        if (item.branch.revno != null)
                            NotifyMessageWrite(string.Format(" revno \"{0}\"",
                                item.branch.revno));

                        if (item.branch.changeset != null)
                            NotifyMessageWrite(string.Format(" changeset \"{0}\"",
                                item.branch.changeset));

                        if (item.branch.cutInheritance != null)
                            NotifyMessageWrite(string.Format(" cutinheritance \"{0}\"",
                                item.branch.cutInheritance));
                    }

                    if (item.label != null && item.label.name != null)
                    {
                        // A label is indented four spaces when a branch rule was written for the
                        // item and two spaces otherwise.
                        string tab = item.branch != null ? "    " : "  ";
                        NotifyMessage(string.Format(tab + "label \"{0}\"",
                            item.label.name));
                    }

                    if (item.checkout != null && item.checkout.name != null)
                    {
                        NotifyMessage(string.Format("  co \"{0}\"",
                            item.checkout.name));
                    }

                    if (item.shelve != null && item.shelve.name != null)
                        NotifyMessage(string.Format("  shelve \"{0}\"",
                            item.shelve.name));

                    // This blank line is written after each item, and the one below after each
                    // repository.
                    NotifyMessage(string.Empty);
                }

                NotifyMessage(string.Empty);
            }
        }
    }
}
