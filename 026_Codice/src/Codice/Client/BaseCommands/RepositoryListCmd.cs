/*
 * Prints the repositories of a server, one formatted line each. Execute reads an optional --format
 * and an optional server argument, falling back to a default format and to the configured default
 * server. User formats name fields with brace keywords, which TranslateRepositoryFormat rewrites
 * into composite-format indexes. string.Format then fills those indexes with id, name, server,
 * owner and GUID in that fixed order. The per-repository owner lookup runs only when the format
 * actually refers to the owner.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_REPOSITORY_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_REPOSITORY_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_REPOSITORY_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            // --format is the only option accepted; any other fails the check before the server is
            // contacted.
            if (!CheckCommandOptions.Check(cla, new string[] { "--format" }, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // if format is not specified, it will be set to default and 
            // a message "no repositories" will be printed to error stream
            // if format IS specified, "no repositories" is printed to standard output
            bool formatIsDefault = false;
            string repListFormat = cla["--format"];

            if (repListFormat == null)
            {
                formatIsDefault = true;
                repListFormat = DEFAULT_FORMAT;
            }

            // The exact word TABLE, matched case-sensitively, selects a fixed layout of id, name
            // and server instead of a user format.
            if (repListFormat == TABLE_KEYWORD)
                repListFormat = TABLE_FORMAT;

            string server = cla.ReadArgument();

            // With no server argument the configured default server is used, both for the query
            // and in the printed server field.
            if (server == null)
                server = ClientConfig.Get().GetDefaultServer();

            Codice.CM.Interfaces.IRepositoryHandler repCmds = CmConnection.Get().GetRepositoryHandler(server);

            RepositoryInfo[] repositories = repCmds.GetRepositoryList();

            // A null list from the handler ends the command with success and prints nothing.
            if (repositories == null)
                return 0;

            if (repositories.Length == 0)
            {
                if (formatIsDefault)
                {
                    notifier.NotifyError(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MessageNoRepositories));
                }

                return 0;
            }

            // The check runs before translation, so it catches both the named owner keyword and an
            // index {3} written directly. Example: the default {1}@{2} contains neither, so no
            // owner lookups are made.
            bool resolveOwners = repListFormat.IndexOf(REPOSITORY_OWNER_KEYWORD) >= 0 ||
                (repListFormat.IndexOf("{3}") >= 0);

            // translate the format string in formal format ( {0} {1} ... )
            string repsListFormal = TranslateRepositoryFormat(repListFormat);

            // show as rows ( even if not needed ), using the computed format
            foreach (RepositoryInfo info in repositories)
            {
                // Null entries in the returned array are skipped rather than printed.
                if (info == null)
                    continue;

                string ownerName = resolveOwners ?
                    UserInfo.Get().GetNameFromSeidOnServer(server, info.Owner) :
                    string.Empty;

                // The argument order 0 id, 1 name, 2 server, 3 owner, 4 GUID must match the
                // indexes produced by TranslateRepositoryFormat. ownerName is empty when owners
                // were not resolved.
                notifier.NotifyMessage(string.Format(repsListFormal,
                    info.Id, info.Name, server, ownerName, info.GUID));
            }

            return 0;
        }

        /// <summary>
        /// Only the opening brace and keyword are replaced, so alignment and format suffixes
        /// survive: {repname,-20} becomes {1,-20}. {tab} and {newline} become a tab and the
        /// platform newline. Numeric placeholders pass through unchanged, and a null or empty
        /// format yields an empty string.
        /// </summary>
        private string TranslateRepositoryFormat(string repFormat)
        {
            if (string.IsNullOrEmpty(repFormat))
                return string.Empty;

            return repFormat.Replace("{" + TAB_KEYWORD + "}", "\t").
                Replace("{" + NEW_LINE_KEYWORD + "}", Environment.NewLine).
                Replace("{" + REPOSITORY_ID_KEYWORD, "{0").
                Replace("{" + REPOSITORY_NAME_KEYWORD, "{1").
                Replace("{" + REPOSITORY_SERVER_KEYWORD, "{2").
                Replace("{" + REPOSITORY_OWNER_KEYWORD, "{3").
                Replace("{" + REPOSITORY_GUID_KEYWORD, "{4");
        }

        /// <summary>
        /// Prints name@server. For example, a repository named default on server myserver prints
        /// default@myserver.
        /// </summary>
        const string DEFAULT_FORMAT = "{1}@{2}";
        const string TABLE_KEYWORD = "TABLE";
        /// <summary>
        /// The TABLE layout prints id, name and server, each preceded by a single space.
        /// </summary>
        const string TABLE_FORMAT = " {0} {1} {2}";

        const string TAB_KEYWORD = "tab";
        const string NEW_LINE_KEYWORD = "newline";

        const string REPOSITORY_ID_KEYWORD = "repid";
        const string REPOSITORY_NAME_KEYWORD = "repname";
        const string REPOSITORY_SERVER_KEYWORD = "repserver";
        const string REPOSITORY_OWNER_KEYWORD = "repowner";
        const string REPOSITORY_GUID_KEYWORD = "repguid";
    }
}
