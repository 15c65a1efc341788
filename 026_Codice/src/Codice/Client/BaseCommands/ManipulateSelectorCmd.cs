/*
 * Prints a workspace's selector after pinning each branch rule to the newest changeset on that
 * branch at or before a given date. It extends ShowSelectorCmd: it resolves the workspace the same
 * way and prints through its WriteTextFromWorkspaceSelector. Execute fetches the selector,
 * Manipulate changes the branch rules in place, and the changed selector is then printed.
 * GetChangesetAtDate runs one find query for each branch rule. The changed selector is only
 * printed and is not stored.
 */
using System.Collections;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ManipulateSelectorCmd : ShowSelectorCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_MANIPULATESELECTOR");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_MANIPULATESELECTOR");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_MANIPULATESELECTOR");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            var validOptions = new string[] {
                "--equivalent", "--atdate"
            };

            string strError;
            if (!CheckCommandOptions.Check(cla, validOptions, out strError))
            {
                notifier.NotifyError(strError);
                return 1;
            }

            string path = cla.ReadArgument();

            // With no path argument, the current directory is used.
            if (cla.ArgumentReadCount() == 0)
            {
                path = Codice.Client.Common.Platform.GetPath(CurrentDirectory.Get());
            }

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(wkHandler, path);

            // A path that is not inside a workspace throws instead of returning an error code.
            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMessageUsedSelector,
                wkInfo.Name));

            bool equivalent = cla["--equivalent"] != null;
            string date = cla["--atdate"];

            ISelectorHandler sHandler = CmConnection.Get().GetSelectorHandler();
            string wkSelectorText = sHandler.GetSelectorText(wkInfo);
            
            // A workspace with no selector text is reported as an error and returns 1 before
            // GetSelector is called.
            if (wkSelectorText == null)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageManipulateselectorNoselector));
                return 1;
            }
            
            WorkspaceSelector selector = sHandler.GetSelector(wkInfo, equivalent);
            Manipulate(notifier, wkInfo, selector, date);
            WriteTextFromWorkspaceSelector(selector);

            notifier.NotifyMessage(string.Empty);

            return 0;
        }

        /// <summary>
        /// Without --atdate nothing is changed, so the output is the selector as fetched. Items
        /// with no branch rule are skipped. A rule whose query finds no changeset keeps the
        /// changeset it already had.
        /// </summary>
        static void Manipulate(
            ICmdNotifier notifier, 
            WorkspaceInfo wkInfo, 
            WorkspaceSelector selector,
            string date)
        {
            foreach (RepositorySelector repSelector in selector.Selectors)
            {
                foreach (ItemSelector item in repSelector.items)
                {
                    BranchSelector branch = item.branch;
                    if (branch == null)
                        continue;

                    if (!string.IsNullOrEmpty(date))
                    {
                        string changeset = GetChangesetAtDate(notifier, date,
                            branch.name, wkInfo, repSelector.name);

                        if (!string.IsNullOrEmpty(changeset))
                        {
                            branch.changeset = changeset;
                        }
                    }
                }
            }
        }
        static string GetChangesetAtDate(ICmdNotifier notifier, string date, string branch,
            WorkspaceInfo wkInfo, string repository)
        {
            FindQueryCmdImpl q = new FindQueryCmdImpl(wkInfo, notifier, null);

            // The date, branch and repository are placed as they are inside single quotes in the
            // query text.
            QueryResult result = q.FindQuery(string.Format(
                "find changesets where date <= '{0}' and branch = '{1}' on repository '{2}'",
                date, branch, repository));

            // Only the first result set is read, and each of its entries is cast to ChangesetInfo.
            IList results = result.Result[0];

            if (results.Count < 1)
                return null;

            // Starts at 0, so only ids above 0 can be picked. From ids 12, 40 and 25 the result is
            // "40".
            long id = 0;
            foreach (ChangesetInfo ci in results)
            {
                long num = ci.ChangesetId;

                if (num > id)
                {
                    id = num;
                }
            }

            // The largest id is returned as its decimal text, and it is written into the branch
            // rule's changeset field.
            return id.ToString();
        }
    }
}
