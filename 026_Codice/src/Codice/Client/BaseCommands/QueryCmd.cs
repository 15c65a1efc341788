/*
 * Runs a query against a repository, chosen by --repository or by the workspace that contains the
 * current directory, and prints the result or saves it as XML. Before sending, Parse replaces
 * SolveUser(...) and SolvePath(...) macros in the query text with the SEID data or item id they
 * resolve to. After the server answers, SubstituteValuesInDataSet rewrites the columns named in
 * --solveuser and --solvepath, turning user SIDs into names and item ids into paths. The two
 * column lists are instance fields: Execute fills them before the result is processed, and
 * SubstituteValuesInDataSet reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class QueryCmd : BaseConsoleCmd, ICommand
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_QUERY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_QUERY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_QUERY");
        }

        /// <summary>
        /// Returns 0 when the query ran, including when the server returned no DataSet. Returns 1
        /// on invalid options, no repository, no query, or any exception raised while parsing,
        /// querying or resolving values.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier notifier = this;
            cla.DontExpandWildcards();

            string[] aOptions = new string[] {
                "--outputfile", "--solveuser",
                "--solvepath", "--columnwidth", "--repository", "--nocolumnname",
                "--columnseparator"};

            string sError;
            if (!CheckCommandOptions.Check(cla, aOptions, out sError))
            {
                notifier.NotifyError(sError);
                return 1;
            }

            string sRepository = cla["--repository"];
            RepositoryInfo repInfo = null;
            // Without --repository, the current directory must belong to a workspace, or the
            // command fails with exit code 1.
            if (sRepository == null)
            {
                IWorkspaceTreeHandler wsTreeHandler
                    = CmConnection.Get().GetWorkspaceTreeHandler();

                repInfo = wsTreeHandler.GetRepositoryFromPath(
                    Platform.GetPath(CurrentDirectory.Get()));

                if (repInfo == null)
                {
                    notifier.NotifyError(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.CantExecuteAdvQuery));
                    return 1;
                }
            }
            else
            {
                BaseCommandsImpl bcmd = (BaseCommandsImpl)BuildBaseCommands();
                repInfo = bcmd.GetRepositoryInfo(sRepository);
            }

            // Build query args
            string sQuery = string.Empty;
            string sArgument;
            // Every remaining positional argument is appended to the query text in order.
            while ((sArgument = cla.ReadArgument()) != null)
            {
                sQuery += sArgument;
            }

            ReadColumns(cla["--solveuser"], mUserColumnsToSolve);
            ReadColumns(cla["--solvepath"], mItemIdColumnsToSolve);

            // No positional argument at all means there is no query, so usage is shown.
            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            DataSet ds = null;

            try
            {
                // The workspace found here is passed on to SolveItemId when item id columns are
                // resolved to paths.
                WorkspaceInfo currentWkInfo = GetCurrentWorkspace(false);

                // Macro resolution runs inside the try, so an unknown user or path is reported as
                // an error with exit code 1.
                sQuery = Parse(sQuery);
                ds = SubstituteValuesInDataSet(
                    repInfo,
                    currentWkInfo,
                    CmConnection.Get().GetItemHandler(repInfo.Server).ExecuteQuery(
                        repInfo.Id, sQuery) as DataSet);
            }
            catch (Exception e)
            {
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(e.Message));
                return 1;
            }

            if (ds == null)
                return 0;

            // With --outputfile, the substituted DataSet is written as XML instead of printed.
            if (cla["--outputfile"] != null)
            {
                ds.WriteXml(cla["--outputfile"]);
            }
            else
            {
                PrintDataSet(
                    notifier, ds, cla["--columnwidth"],
                    cla["--nocolumnname"] == null,
                    cla["--columnseparator"]);
            }

            return 0;
        }

        /// <summary>
        /// Clears the target list first, so a second Execute on the same instance starts fresh. A
        /// value like " owner , date" yields "owner" and "date" after trimming, and empty entries
        /// between commas are kept as empty strings.
        /// </summary>
        static void ReadColumns(string list, List<string> result)
        {
            result.Clear();
            if (list == null)
                return;

            string[] aColumns = list.Split(',');

            foreach (string sColumn in aColumns)
            {
                result.Add(sColumn.Trim());
            }
        }

        /// <summary>
        /// Builds a copy of the server's plasticTable rather than editing it in place. Each column
        /// is recreated with only its name, so it gets DataColumn's default string type. Returns
        /// null when the server returned no DataSet.
        /// </summary>
        private DataSet SubstituteValuesInDataSet(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            DataSet original)
        {
            if (original == null)
                return null;

            List<int> indicesUserSid = GetIndices(original, mUserColumnsToSolve);
            List<int> indicesItemId = GetIndices(original, mItemIdColumnsToSolve);

            DataTable originalResult = original.Tables["plasticTable"];

            DataTable resultTable = new DataTable("plasticTable");

            resultTable.Locale = CultureInfo.InvariantCulture;

            foreach (DataColumn col in originalResult.Columns)
            {
                resultTable.Columns.Add(
                    new DataColumn(col.ColumnName));
            }

            foreach (DataRow row in originalResult.Rows)
            {
                object[] rowCopy = new object[resultTable.Columns.Count];

                for (int i = 0; i < originalResult.Columns.Count; i++)
                {
                    // A column listed for both user and path resolution is resolved as a user,
                    // because that check comes first.
                    if (indicesUserSid.Contains(i))
                    {
                        rowCopy[i] = SolveUserSid(row[i].ToString());
                    }
                    else if (indicesItemId.Contains(i))
                    {
                        string sSolvedPath = SolveItemId(repInfo, wkInfo, row[i].ToString());

                        // An item id with no path yields the localized no-path-found text instead
                        // of an empty cell.
                        rowCopy[i] = string.IsNullOrEmpty(sSolvedPath) ?
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.CmdMsgNopathfound) :
                            sSolvedPath;
                    }
                    else
                    {
                        rowCopy[i] = row[i];
                    }
                }

                resultTable.Rows.Add(rowCopy);
            }

            // The wrapper DataSet is named queryResult, but the table keeps the name plasticTable,
            // which PrintDataSet looks up.
            return new DataSet("queryResult")
                {
                    Locale = CultureInfo.InvariantCulture,
                    Tables = { resultTable }
                };
        }

        /// <summary>
        /// Returns the positions of columns whose names match any entry, ignoring case. A name
        /// listed twice adds its index twice, which the Contains checks tolerate.
        /// </summary>
        static List<int> GetIndices(DataSet ds, List<string> columnNames)
        {
            List<int> retVal = new List<int>();
            DataTable table = ds.Tables["plasticTable"];

            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];

                foreach (string sColumnName in columnNames)
                {
                    if (sColumnName.ToLower() == column.ColumnName.ToLower())
                    {
                        retVal.Add(i);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Without a separator, each value is left-aligned in a fixed width, 15 by default;
        /// --columnwidth 20 gives the format {0,-20}, which pads shorter values but does not cut
        /// longer ones. With a separator, values are unpadded and the separator goes between row
        /// values but not after the last.
        /// </summary>
        static void PrintDataSet(
            Codice.Client.Commands.ICmdNotifier notifier,
            DataSet ds, string columnWidth, bool bPrintColumnName,
            string separator)
        {
            string sFormat = "{0}";
            bool bPrintSeparator = true;
            if (string.IsNullOrEmpty(separator))
            {
                int iColumnWidth = 15;
                if (columnWidth != null)
                {
                    iColumnWidth = int.Parse(columnWidth);
                }

                sFormat = "{0,-" + iColumnWidth.ToString() + "}";
                bPrintSeparator = false;
            }

            DataTable table = ds.Tables["plasticTable"];

            if (bPrintColumnName)
            {
                string sColumnName = string.Empty;

                foreach (DataColumn column in table.Columns)
                {
                    sColumnName += string.Format(sFormat, column.ColumnName);
                }

                notifier.NotifyMessage(sColumnName);
            }

            int iLastColumn = table.Columns.Count - 1;

            foreach (DataRow row in table.Rows)
            {
                string sRow = string.Empty;
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    sRow += string.Format(sFormat, row[i].ToString());
                    if (bPrintSeparator && i != iLastColumn)
                    {
                        sRow += separator;
                    }
                }

                notifier.NotifyMessage(sRow);
            }
        }

        /// <summary>
        /// Parses the cell as a long, so a non-numeric cell throws. It then asks the workspace tree
        /// handler for the last path of that one item and returns the first entry of the answer.
        /// </summary>
        static string SolveItemId(RepositoryInfo repInfo, WorkspaceInfo wkInfo, string itemId)
        {
            IWorkspaceTreeHandler treeHandler
                = CmConnection.Get().GetWorkspaceTreeHandler();

            long iItemId = long.Parse(itemId);

            string[] aPaths = treeHandler.GetItemLastPath(repInfo, wkInfo, new long[] { iItemId });

            return aPaths[0];
        }

        /// <summary>
        /// Resolves user macros before path macros. Each pass replaces SolveUser(x) or
        /// SolvePath(x), in any letter case and with optional spaces before the parenthesis, by the
        /// resolved text.
        /// </summary>
        private static string Parse(string query)
        {
            query = SubstituteRegularExpression(
                "SolveUser[ ]*[(]([^)]+)[)]",
                query,
                new SolveParameterDelegate(SolveUserName));

            query = SubstituteRegularExpression(
                "SolvePath[ ]*[(]([^)]+)[)]",
                query,
                new SolveParameterDelegate(SolvePath));

            return query;
        }

        /// <summary>
        /// Converts the argument to a platform path, looks it up in the workspace tree and returns
        /// its item id as text. A path not found in the tree throws ITEM_NOT_FOUND.
        /// </summary>
        private static string SolvePath(string path)
        {
            path = Platform.GetPath(path);

            IWorkspaceTreeHandler wkTreeHandler
                = CmConnection.Get().GetWorkspaceTreeHandler();

            WorkspaceTreeNode node = wkTreeHandler.WkGetWorkspaceTreeNode(path);

            if (node == null)
                throw new CmException("ITEM_NOT_FOUND", path);

            return node.RevInfo.ItemId.ToString();
        }

        /// <summary>
        /// Tries the SEID built with false first and falls back to true. If neither yields a name,
        /// it throws SECURITY_USER_GROUP_UNKNOWN.
        /// </summary>
        private static string SolveUserSid(string sid)
        {
            string userName = UserInfo.Get().GetNameFromSeidOnDefaultServer(
                new SEID(sid, false));

            if (string.IsNullOrEmpty(userName))
                userName = UserInfo.Get().GetNameFromSeidOnDefaultServer(
                    new SEID(sid, true));

            if (string.IsNullOrEmpty(userName))
                throw new CmException("SECURITY_USER_GROUP_UNKNOWN", sid);

            return userName;
        }

        /// <summary>
        /// Reverse of SolveUserSid: looks the name up with false, then with true, and returns the
        /// SEID's Data. Throws when both lookups fail.
        /// </summary>
        private static string SolveUserName(string name)
        {
            SEID seid = UserInfo.Get().GetSeidFromNameOnDefaultServer(name, false);

            if (seid == null)
                seid = UserInfo.Get().GetSeidFromNameOnDefaultServer(name, true);

            if (seid == null)
                throw new CmException("SECURITY_USER_GROUP_UNKNOWN", name);

            return seid.Data;
        }

        /// <summary>
        /// Each pass searches from the start of the text, solves group 1 (the text between the
        /// parentheses) and replaces every identical occurrence of the whole match at once. For
        /// example, "SolvePath(a) or SolvePath(a)" resolves a only once. The loop ends when no
        /// match remains.
        /// </summary>
        private static string SubstituteRegularExpression(
            string pattern,
            string query,
            SolveParameterDelegate solver)
        {
            System.Text.RegularExpressions.Regex regExpression =
                new System.Text.RegularExpressions.Regex(
                    pattern,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            System.Text.RegularExpressions.Match match = regExpression.Match(query);

            while (match.Success)
            {
                query = query.Replace(
                    match.Value,
                    solver(match.Groups[1].ToString()));

                match = regExpression.Match(query);
            }

            return query;
        }

        /// <summary>
        /// Column names whose values are resolved as user SIDs; filled by Execute through
        /// ReadColumns and read by SubstituteValuesInDataSet.
        /// </summary>
        private List<string> mUserColumnsToSolve = new List<string>();
        /// <summary>
        /// Column names whose item id values are turned into paths, filled and read the same way.
        /// </summary>
        private List<string> mItemIdColumnsToSolve = new List<string>();
    }
}
