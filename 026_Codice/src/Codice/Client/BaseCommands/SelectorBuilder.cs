/*
 * Builds workspace selector texts from repository, branch, label, changeset and shelve values,
 * reads selector text from files, and reads display values back out of parsed selectors. Most
 * generators emit the same shape: a repository line of the form "name@server", a root path line,
 * and one or two rule lines. Object names lose one leading "br:" or "lb:" prefix before they are
 * inserted. GetDefaultOrFirstSelector and the one-argument GetSampleSelector query the server for
 * repository and main-branch data, then hand off to the three-argument GetSampleSelector.
 * GetSelectorFromSwitchEntry picks a generator by the entry's runtime type, while
 * GetRepositoryBranchLabelAndChangesetFromSelector goes the other way and fills caller strings
 * from a parsed WorkspaceSelector.
 */
using System;
using System.IO;
using System.Collections;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.CheckIn;
using Codice.Client.BaseCommands.Changelist;

using Codice.CM.Client.Differences;
using Codice.Client.Common.EventTracking;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Selectors;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Client.Gui;
using Codice.Client.Common.Threading;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Holds no state; only the methods that call ClientConfig, CmConnection or BaseCommandsImpl
    /// reach outside the class, and all the others just format strings.
    /// </summary>
    public static class SelectorBuilder
    {
        /// <summary>
        /// Returns an empty string when no default server is configured or when that server lists
        /// no repositories, so callers must handle "" rather than null.
        /// </summary>
        public static string GetDefaultOrFirstSelector()
        {
            string server = ClientConfig.Get().GetDefaultServer();

            if (string.IsNullOrEmpty(server))
            {
                return "";
            }

            // The repository list is fetched from the server on every call; nothing is cached
            // here.
            IList repList = CmConnection.Get().GetRepositoryHandler(server).
                GetRepositoryList();

            if (repList.Count == 0)
            {
                return "";
            }

            RepositoryInfo shownRep = null;
            //show first the default rep
            foreach (RepositoryInfo repInfo in repList)
            {
                if (repInfo.Name == "default")
                {
                    shownRep = repInfo;
                    break;
                }
            }

            if (shownRep == null)
            {
                shownRep = repList[0] as RepositoryInfo;
            }

            return SelectorBuilder.GetSampleSelector(shownRep.Name, shownRep.Server, GetMainBranch(shownRep));
        }

        /// <summary>
        /// Returns "" rather than null when the server reports no main branch. GetSampleSelector
        /// then turns that "" into "/", so the sample still has a branch rule.
        /// </summary>
        static string GetMainBranch(RepositoryInfo repInfo)
        {
            BranchInfo mainBranchInfo = CmConnection.Get().GetBranchHandler(repInfo.Server).GetMainBranch(repInfo.Id);

            string mainBranch = "";
            if (mainBranchInfo != null)
            {
                mainBranch = mainBranchInfo.Name;
            }

            return mainBranch;
        }

        /// <summary>
        /// Returns null, not "", for a null or empty repository argument, unlike
        /// GetDefaultOrFirstSelector.
        /// </summary>
        public static string GetSampleSelector(string repository)
        {
            if (String.IsNullOrEmpty(repository))
            {
                return null;
            }

            BaseCommandsImpl mBaseCommandsImpl = new BaseCommandsImpl();

            RepositoryInfo repInfo = mBaseCommandsImpl.
                GetRepositoryInfo(repository);

            return GetSampleSelector(repInfo.Name, repInfo.Server, GetMainBranch(repInfo));
        }

        /// <summary>
        /// Adds a leading "/" when the branch name lacks one and fills SAMPLE_SELECTOR, which uses
        /// the same branch for both the br and co rules. For example, ("default", "server", "main")
        /// yields br "/main" and co "/main". A null branchName throws on the StartsWith call.
        /// </summary>
        public static string GetSampleSelector(string repositoryName,
            string serverName, string branchName)
        {
            if (!branchName.StartsWith("/"))
            {
                branchName = "/" + branchName;
            }

            string sample = String.Format(SAMPLE_SELECTOR, repositoryName,
                serverName, branchName);

            return sample;
        }

        /// <summary>
        /// Returns the whole file as one string, decoded with Encoding.Default rather than a fixed
        /// encoding. The finally block closes the reader even when the read throws.
        /// </summary>
        public static string GetSelectorFromFile(string filename)
        {
            TextReader reader = new StreamReader(filename, System.Text.Encoding.Default);
            try
            {
                return reader.ReadToEnd();
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Overwrites a ref argument only when the selector supplies that value, so each caller's
        /// initial values remain as the fallback. A null selector leaves all five strings
        /// unchanged.
        /// </summary>
        public static void GetRepositoryBranchLabelAndChangesetFromSelector(
            WorkspaceSelector selector,
            ref string selectedBranch,
            ref string selectedLabel,
            ref string selectedChangeset,
            ref string selectedRepository,
            ref string selectedShelve,
            bool bMachineReadable)
        {
            if (selector == null)
            {
                return;
            }

            // When there are several repository rules, branch, label and repository all get the
            // "multiple" marker, and changeset and shelve keep their incoming values.
            if (selector.Selectors.Length > 1)
            {
                selectedBranch =
                    GetMultipleStringLiteral(bMachineReadable);
                selectedLabel =
                    GetMultipleStringLiteral(bMachineReadable);
                selectedRepository =
                    GetMultipleStringLiteral(bMachineReadable);
                return;
            }

            // Sets the repository name before the item check; if the next branch finds several
            // items, this value is replaced by the marker.
            if (selector.Selectors[0].name != null)
            {
                selectedRepository = String.Format("{0}", selector.Selectors[0].name);
            }

            RepositorySelector repSel = selector.Selectors[0];
            if (repSel.items.Length > 1)
            {
                selectedBranch =
                    GetMultipleStringLiteral(bMachineReadable);
                selectedLabel =
                    GetMultipleStringLiteral(bMachineReadable);
                selectedRepository =
                    GetMultipleStringLiteral(bMachineReadable);
                return;
            }

            ItemSelector itemSel = repSel.items[0];

            // With no branch rule the branch becomes the "none" marker, which is an empty string
            // in machine-readable mode.
            if (itemSel.branch == null)
                selectedBranch = GetNoneStringLiteral(bMachineReadable);
            else
            {
                selectedBranch = itemSel.branch.name;
                // A checkout branch that differs from the read branch is reported as "multiple".
                // For example, branch "/main" with checkout "/main/task" gives the marker instead
                // of "/main".
                if (itemSel.checkout != null)
                {
                    if (!itemSel.branch.name.Equals(itemSel.checkout.name))
                    {
                        selectedBranch = GetMultipleStringLiteral(
                            bMachineReadable);
                    }
                }
            }

            if (itemSel.label != null)
            {
                selectedLabel = itemSel.label.name;
            }

            // The changeset is read only through the branch rule, so a selector without a branch
            // never sets it.
            if (itemSel.branch != null &&
                itemSel.branch.changeset != null)
            {
                selectedChangeset = itemSel.branch.changeset;
            }

            if (itemSel.shelve != null)
                selectedShelve = itemSel.shelve.name;
        }

        /// <summary>
        /// Machine-readable output gets the fixed token ":M:", so the value does not change with
        /// the UI language; otherwise the localized word is returned.
        /// </summary>
        static string GetMultipleStringLiteral(bool machinereadable)
        {
            if (machinereadable)
                return ":M:";

            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.Multiple);
        }

        static string GetNoneStringLiteral(bool machinereadable)
        {
            if (machinereadable)
                return String.Empty;

            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.FemaleNone);
        }

        /// <summary>
        /// Both this overload and the RepositorySpec overload end in the string version below.
        /// </summary>
        public static string GetSelectorFromSmartBranch(
            RepositoryInfo repInfo, string brName)
        {
            return GetSelectorFromSmartBranch(repInfo.GetRepSpec(), brName);
        }

        public static string GetSelectorFromSmartBranch(
            RepositorySpec repSpec, string brName)
        {
            return GetSelectorFromSmartBranch(repSpec.Name,
                repSpec.Server, brName);
        }

        /// <summary>
        /// Strips one leading "br:" and emits a smartbranch rule. For example, ("code", "server",
        /// "br:/main") gives rep "code@server", path "/", smartbranch "/main". Lines are joined
        /// with "\n", whereas SAMPLE_SELECTOR uses "\r\n".
        /// </summary>
        public static string GetSelectorFromSmartBranch(
            string repName,
            string server,
            string brName)
        {
            if (brName.StartsWith("br:"))
            {
                brName = brName.Substring(3);
            }

            string selector = String.Format("rep \"{0}@{1}\"\n" +
                "  path \"/\"\n" +
                "    smartbranch \"{2}\"",
                    repName, server, brName);

            return selector;
        }

        /// <summary>
        /// Same layout as the smartbranch selector, but with a label rule after one "lb:" prefix is
        /// stripped.
        /// </summary>
        public static string GetSelectorFromLabel(RepositoryInfo repInfo, string lbName)
        {
            if (lbName.StartsWith("lb:"))
            {
                lbName = lbName.Substring(3);
            }

            string selector = String.Format("rep \"{0}@{1}\"\n" +
                "  path \"/\"\n" +
                "    label \"{2}\"",
                    repInfo.Name, repInfo.Server, lbName);

            return selector;
        }

        /// <summary>
        /// Puts the changeset on the same rule line as the smartbranch; csNumber is inserted
        /// verbatim without any check.
        /// </summary>
        public static string GetSelectorFromBranchAndChangeset(
            RepositoryInfo repInfo,
            string brName,
            string csNumber)
        {
            if (brName.StartsWith("br:"))
            {
                brName = brName.Substring(3);
            }

            string selector = String.Format("rep \"{0}@{1}\"\n" +
                "  path \"/\"\n    smartbranch \"{2}\" changeset \"{3}\"", repInfo.Name, repInfo.Server, brName, csNumber);

            return selector;
        }

        /// <summary>
        /// The shelve name is inserted as given; no prefix is stripped here.
        /// </summary>
        public static string GetSelectorFromShelve(RepositoryInfo repInfo, string shelve)
        {
            string selector = String.Format("rep \"{0}@{1}\"\n  path \"/\"\n    shelve \"{2}\"",
                    repInfo.Name, repInfo.Server, shelve);

            return selector;
        }

        /// <summary>
        /// With a branch, this emits branch and checkout rules for that branch, plus an optional
        /// label chain; with no branch, it emits only a label rule, or an empty rule line when both
        /// inputs are null or empty.
        /// </summary>
        public static string GetSelectorStrFromBranchAndLabel(
            RepositoryInfo repInfo, string brName, string label)
        {
            string strSelectorWorkspace = "";
            string labelSelector = "";
            bool bBranch = brName != null && brName != "";
            bool bLabel = label != null && label != "";

            if (bBranch)
            {
                if (brName.StartsWith("br:"))
                {
                    brName = brName.Substring(3);
                }
                if (bLabel)
                {
                    // Builds one label entry per branch level below the root, then appends LAST.
                    // For "/main/task" the split gives ["", "main", "task"], count 1, and the
                    // result is "L;LAST". For "/main/task/sub" the count is 2 and the result is
                    // "L;L;LAST". For "/main" the count is 0, so no label clause is added.
                    string[] tokens = brName.Split(new Char[] { '/' });
                    int tokensCount = tokens.Length - 2;
                    for (int tokenNro = 0; tokenNro < tokensCount; tokenNro++)
                    {
                        if (tokenNro + 1 < tokensCount)
                            labelSelector = labelSelector + label + ";";
                        else
                            labelSelector += label;
                    }

                    if (tokensCount > 0)
                        labelSelector += ";LAST";

                    if (labelSelector != String.Empty)
                        labelSelector = String.Format("label \"{0}\"",
                                            labelSelector);
                }

                // The {3} slot follows the branch rule after a space, so an empty label leaves a
                // trailing space on that line.
                strSelectorWorkspace = String.Format("rep \"{0}@{1}\"\n" +
                    "  path \"/\"\n" +
                    "    branch \"{2}\" {3}\n" +
                    "    checkout \"{2}\"",
                        repInfo.Name,
                        repInfo.Server,
                        brName,
                        labelSelector);
            }
            else
            {
                if (bLabel)
                {
                    labelSelector = String.Format("label \"{0}\"", label);
                }

                strSelectorWorkspace = String.Format("rep \"{0}@{1}\"\n" +
                    "  path \"/\"\n    {2}",
                            repInfo.Name,
                            repInfo.Server,
                            labelSelector);
            }

            return strSelectorWorkspace;
        }

        /// <summary>
        /// Tests the four entry types in a fixed order and returns "" for any other type, including
        /// null.
        /// </summary>
        public static string GetSelectorFromSwitchEntry(
            SwitchToSelectorEntry entry)
        {
            if (entry is SwitchToBranchSelectorEntry)
            {
                SwitchToBranchSelectorEntry entryCasted =
                    (SwitchToBranchSelectorEntry)entry;
                return SelectorBuilder.GetSelectorFromSmartBranch(
                    entryCasted.repInfo, entryCasted.branch);
            }
            if (entry is SwitchToLabelSelectorEntry)
            {
                SwitchToLabelSelectorEntry entryCasted =
                    (SwitchToLabelSelectorEntry)entry;
                return SelectorBuilder.GetSelectorFromLabel(
                    entryCasted.repInfo, entryCasted.label);
            }
            if (entry is SwitchToChangesetSelectorEntry)
            {
                SwitchToChangesetSelectorEntry entryCasted =
                    (SwitchToChangesetSelectorEntry)entry;
                return SelectorBuilder.GetSelectorFromBranchAndChangeset(
                    entryCasted.repInfo, entryCasted.branch, entryCasted.changeset);
            }
            if (entry is SwitchToShelveSelectorEntry)
            {
                SwitchToShelveSelectorEntry entryCasted =
                    (SwitchToShelveSelectorEntry)entry;
                return SelectorBuilder.GetSelectorFromShelve(
                    entryCasted.repInfo, entryCasted.Shelve);
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the other generators, this uses CRLF line endings, the long "repository" keyword
        /// and the short "br"/"co" rule keywords.
        /// </summary>
        private const string SAMPLE_SELECTOR =
                "repository \"{0}@{1}\"\r\n" +
                "  path \"/\"\r\n" +
                "    br \"{2}\"\r\n" +
                "    co \"{2}\"\r\n";
    }
}
