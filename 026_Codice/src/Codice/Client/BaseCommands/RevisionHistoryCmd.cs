/*
 * Prints the revision history of one or more items given as workspace paths or revision specs.
 * Execute validates options, builds a format string, and passes each positional argument to
 * RevisionHistory through a shared HistoryRevisionPrinter. RevisionHistory collects the item's
 * history, plus removals and moves when --moveddeleted is given, into RevisionDisplay objects. It
 * sorts them by time and changeset, trims them to --limit, and prints them. Items are independent:
 * a CmException on one is reported and sets the exit code to 1 without stopping the rest. The
 * printer is flushed once, at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RevisionHistoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_HISTORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_HISTORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_HISTORY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions = new string[] {
                "--format", "--long", "--symlink", "--xml",
                "--encoding", "--moveddeleted", "--limit" };

            string error;
            // Unlike the repository commands, a failed option check here reports only the error,
            // not the usage text.
            if (!CheckCommandOptions.Check(cla, validOptions, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // The user format is first rewritten by TranslateFormat into indexes 0 to 14. It is
            // then passed to FormatString.GetInfoFormatString together with the default format and
            // a list of fifteen field names, one per index.
            string format = FormatString.GetInfoFormatString(
                TranslateFormat(cla["--format"]),
                DEFAULT_FORMAT_STRING,
                new object[] {
                    "time", "csetid", "revnumber", "branch", "markers",
                    "owner", "id", "repository", "server", "repspec",
                    "status", "path", "itemid", "size", "hash" });

            bool processSymlinks = cla["--symlink"] != null;
            bool longInfo = cla["--long"] != null;
            bool showMovedDeleted = cla["--moveddeleted"] != null;
            bool hasLimit = cla["--limit"] != null;

            HistoryRevisionPrinter historyRevisionPrinter = new HistoryRevisionPrinter(
                GetConsolePrinter(),
                longInfo,
                format,
                GetXmlOutputConfig(cla));

            int result = 0;
            string itemName;

            int limit = 0;
            // int.Parse throws on a non-numeric --limit before any item is processed. A limit of
            // 0, or no --limit, prints every entry.
            if (hasLimit)
                limit = int.Parse(cla["--limit"]);

            while ((itemName = cla.ReadArgument()) != null)
            {
                int itemResult = RevisionHistory(
                    notifier, itemName, processSymlinks,
                    showMovedDeleted, limit, historyRevisionPrinter);

                // A failing item sets the result to 1, but the loop continues with the next
                // argument.
                if (itemResult != 0)
                    result = 1;
            }

            // The flush happens after every item has been handled and before the usage check, so
            // output already produced is written even when the usage error follows.
            historyRevisionPrinter.FlushOutput();

            // Usage is reported only when no argument was read at all.
            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Only the opening brace and keyword are replaced, so suffixes survive: {date:yyyy-MM-dd}
        /// becomes {0:yyyy-MM-dd} and {branch,-26} becomes {2,-26}. {tab} and {newline} become a
        /// tab and the platform newline. A null or empty format yields an empty string.
        /// </summary>
        static string TranslateFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
                return string.Empty;

            return format.Replace("{tab}", "\t").
                Replace("{newline}", Environment.NewLine).
                Replace("{date", "{0").
                Replace("{changesetid", "{1").
                Replace("{branch", "{2").
                Replace("{markers", "{3").
                Replace("{comment", "{4").
                Replace("{owner", "{5").
                Replace("{id", "{6").
                Replace("{repository", "{7").
                Replace("{server", "{8").
                Replace("{repspec", "{9").
                Replace("{datastatus", "{10").
                Replace("{path", "{11").
                Replace("{itemid", "{12").
                Replace("{size", "{13").
                Replace("{hash", "{14");
        }

        /// <summary>
        /// Returns 0 after printing, or 1 after reporting a CmException's message. Any other
        /// exception type propagates out to Execute.
        /// </summary>
        static int RevisionHistory(
            ICmdNotifier notifier,
            string itemName,
            bool processSymlinks,
            bool showMovedDeleted,
            int limit,
            HistoryRevisionPrinter historyRevisionPrinter)
        {
            IBaseCommands baseCmds = new BaseCommandsImpl();
            List<RevisionDisplay> revisionDisplays = new List<RevisionDisplay>();
            bool serverPathMode = false;

            try
            {
                serverPathMode = false;
                RepositoryInfo repInfo = GetCurrentRepository();
                RevisionInfo revInfo;
                ItemHistory itemHistory;

                // An argument starting with serverpath: or rev: is resolved as a revision spec
                // against the current repository. Anything else is treated as a workspace path.
                if (IsRevisionSpec(itemName))
                {
                    SpecGenerator specGenerator = new SpecGenerator(repInfo);
                    SpecResolver specResolver = new SpecResolver();

                    BaseRevSpec revSpec = specGenerator.GenRevSpec(false, itemName);
                    if (revSpec == null)
                        specGenerator.ExceptIncorrectSpec(itemName);

                    // A spec that resolves to something other than a revision is treated the same
                    // as one that resolves to nothing.
                    revInfo = specResolver.GetObjectInfoFromSpec(revSpec) as RevisionInfo;

                    if (revInfo == null)
                        throw new CmException("ITEM_REVISION_CANT_BE_FOUND_ON_CSET");

                    // The repository is re-resolved from the spec, so a spec naming another
                    // repository is queried there, including by the moved and deleted queries
                    // below.
                    repInfo = specResolver.GetRepInfo(revSpec.repSpec);
                    itemHistory = baseCmds.GetRevisionHistory(
                        repInfo, revInfo.ItemId);
                }
                else
                {
                    // In this branch serverPathMode becomes true and is passed to PrintHeader.
                    // revInfo comes from the workspace tree and is null when the path has no tree
                    // node. A null revInfo leaves itemId empty and skips the moved and deleted
                    // queries.
                    itemHistory = baseCmds.GetRevisionHistory(
                        itemName, processSymlinks);
                    serverPathMode = true;
                    // With --symlink the argument is used unchanged. Otherwise it goes through
                    // Platform.GetPath, matching how the history call was given the
                    // processSymlinks flag.
                    string path = processSymlinks ? 
                        itemName :
                        Platform.GetPath(itemName);
                    WorkspaceTreeNode wktreeNode = baseCmds.GetWorkspaceTreeNodeFromPath(path);
                    revInfo = wktreeNode == null ? null : wktreeNode.RevInfo;
                }

                string itemId = revInfo == null ?
                    string.Empty :
                    revInfo.ItemId.ToString();

                revisionDisplays.AddRange(GetRevisionDisplays(
                    itemName, itemId, itemHistory));

                // Removed and moved entries come from find queries on the item id, read from the
                // first result set only. They are merged into the same list, so they are sorted
                // and limited together with the normal history.
                if (showMovedDeleted && revInfo != null)
                {
                    QueryResult result = baseCmds.FindQuery(repInfo,
                        string.Format("find removed where itemid = {0}",
                            revInfo.ItemId));

                    foreach (RemovedRealizationInfo r in result.Result[0])
                        revisionDisplays.Add(RevisionDisplay.GetRemovedRevisionDiplay(
                            r, repInfo.GetRepSpec(), itemName));

                    result = baseCmds.FindQuery(repInfo,
                        string.Format("find moved where itemid = {0}",
                            revInfo.ItemId));

                    foreach (MoveRealizationInfo m in result.Result[0])
                        revisionDisplays.Add(RevisionDisplay.GetMovedRevisionDiplay(
                            m, repInfo.GetRepSpec(), itemName));
                }

                historyRevisionPrinter.PrintHeader(notifier, itemName, serverPathMode);

                // Entries are sorted by local timestamp, with ties broken by changeset, so the
                // oldest entry prints first and the newest last.
                IEnumerable<RevisionDisplay> orderedRevDisplays = revisionDisplays.
                    OrderBy(r => r.LocalTimeStamp).ThenBy(r => r.Changeset);

                // The limit keeps the newest entries. With 10 entries and --limit 3, start is 7
                // and the last 3 are printed. A limit larger than the count gives start 0.
                int start = limit == 0 ? 0 :
                    Math.Max(0, orderedRevDisplays.Count() - limit);

                foreach (RevisionDisplay revision in orderedRevDisplays.Skip(start))
                    historyRevisionPrinter.PrintRevisionDisplay(revision);

                return 0;
            }
            catch (CmException e)
            {
                notifier.NotifyError(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// A null history yields an empty list. A revision whose BranchId is -1, or whose id is
        /// missing from Branches, gets an empty branch name instead of an error.
        /// </summary>
        static List<RevisionDisplay> GetRevisionDisplays(
            string itemName,
            string itemId,
            ItemHistory itemHistory)
        {
            List<RevisionDisplay> revDisplays = new List<RevisionDisplay>();

            if (itemHistory == null)
                return revDisplays;

            foreach (HistoryRevision rev in itemHistory.Revisions)
            {
                string branchName = "";
                if (rev.BranchId != -1)
                {
                    if (itemHistory.Branches.ContainsKey(rev.BranchId))
                    {
                        branchName = itemHistory.Branches[rev.BranchId].Name;
                    }
                }

                revDisplays.Add(RevisionDisplay.GetRevisionDiplay(rev,
                    itemHistory.RepSpec, itemName, itemId, branchName));
            }

            return revDisplays;
        }

        /// <summary>
        /// The check is a case-sensitive prefix match only. Whether the rest of the text is a valid
        /// spec is left to SpecGenerator.
        /// </summary>
        static bool IsRevisionSpec(string itemName)
        {
            return itemName.StartsWith("serverpath:") ||
                    itemName.StartsWith("rev:");
        }

        /// <summary>
        /// The default shows the short date in the current culture and the time, then the changeset
        /// left-aligned in 3 characters and the branch in 26. Data status and comment follow on
        /// their own lines, separated by a literal \n rather than Environment.NewLine.
        /// </summary>
        const string DEFAULT_FORMAT_STRING =
            "D:{0:d} {0:HH:mm} " +
            "CS:{1,-3} " +
            "B:{2,-26}\n" +
            "DATA:{10,-10}\n" +
            "C:{4,-77}";
    }
}
