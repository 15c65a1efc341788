/*
 * Runs a find query from the command line and prints its results. It checks the options against a
 * fixed list, rebuilds the query text from the command word and the remaining arguments, runs it
 * through FindQueryCmdImpl, and prints the results through a plain or an XML QueryFormatter. The
 * options choose the output file, the encoding and the date format, and XML mode cannot be
 * combined with --format. A total line is printed only for plain output that has no --file, and
 * the time spent on the query and on formatting is logged.
 */
using System;
using System.Text;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class FindQueryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FIND");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FIND");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FIND");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            cla.DontExpandWildcards();
            WorkspaceInfo wkInfo = GetCurrentWorkspace(false);

            string errorArgument;
            string[] allowedArguments = new string[]
            {
                "--format", "--dateformat", "--nototal", "--xml", "-x", "--file", "--encoding" 
            };

            // Any option outside allowedArguments stops the command before anything runs: the
            // offending argument is reported and exit code 1 is returned.
            if (!CheckCommandOptions.Check(cla, allowedArguments, out errorArgument))
            {
                cmdNotifier.NotifyError(errorArgument);
                return 1;
            }

            string strFormat = cla["--format"];
            string strDateFormat = cla["--dateformat"];
            string fileName = cla["--file"];
            // This is taken from --file alone, before the XML fallback below may fill fileName, so
            // it records whether the user asked for a file explicitly.
            bool bOutFileIsInvalid = fileName == null;
            bool noTotal = (cla["--nototal"] != null);

            bool bIsXmlMode = 
                (cla["--xml"] != null || cla["-x"] != null);

            // In XML mode with no usable --file, the value given to --xml, or else to -x, becomes
            // the output file, so "--xml out.xml" writes to out.xml.
            if (string.IsNullOrEmpty(fileName) &&
                bIsXmlMode)
            {
                fileName = !string.IsNullOrEmpty(cla["--xml"]) ?
                    cla["--xml"] : cla["-x"];
            }

            string strEncoding = cla["--encoding"];

            // Encoding stays null unless XML output goes to a file, which defaults it to UTF-8; an
            // explicit --encoding overrides either case.
            Encoding encoding = null;
            if (bIsXmlMode && fileName != null)
                encoding = Encoding.UTF8;

            if (strEncoding != null)
                encoding = XmlOutputSerializer.GetEncoding(strEncoding);

            if (bIsXmlMode && strFormat != null)
                throw new CmException("FORMAT_AND_XML_MODIFIERS_INCOMPATIBLE");

            // The query string starts with cla.Command and each remaining argument is appended
            // after one space, so arguments "a" and "b" give "<command> a b".
            StringBuilder strQuery = new StringBuilder(cla.Command);
            string strArg;
            while ((strArg = cla.ReadArgument()) != null)
                strQuery.AppendFormat(" {0}", strArg);

            // When no argument was read, the usage text is reported and 1 returned before any
            // query is sent.
            if (cla.ArgumentReadCount() == 0)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            int iTime = Environment.TickCount;

            FindQueryCmdImpl findQueryCmdExec = new FindQueryCmdImpl(
                wkInfo, this, strDateFormat);

            QueryResult queryResult = findQueryCmdExec.FindQuery(strQuery.ToString());

            mLogQuery.InfoFormat("Query executed in {0}ms", Environment.TickCount - iTime);

            int iTotal = 0;

            // The config fallback is applied only after FindQueryCmdImpl was built, so the
            // implementation gets the raw --dateformat value (possibly null) while the formatters
            // get the resolved one.
            if (strDateFormat == null)
                strDateFormat = GetDefaultOutputDateFormat();

            QueryFormatter formatter;
            if (bIsXmlMode)
            {
                formatter = new XmlQueryFormatter(
                    this, queryResult.ObjectType, null,
                    strDateFormat, fileName, encoding);
            }
            else
            {
                formatter = new QueryFormatter(this, queryResult.ObjectType,
                    strFormat, strDateFormat, fileName, encoding);
            }

            // The formatter needs the prefix, then every result, then PrintSuffixAndDump, in this
            // order.
            formatter.PrintPreffix();

            iTime = Environment.TickCount;
            // Result and RepInfos are read with the same index, so RepInfos needs at least as many
            // entries as Result; the total adds up each entry's Count.
            for (int i = 0; i < queryResult.Result.Length; ++i)
            {
                formatter.PrintQueryResult(queryResult.RepInfos[i], wkInfo, 
                    queryResult.Result[i]);

                iTotal += queryResult.Result[i].Count;
            }
            mLogQuery.InfoFormat("Formatted query in {0}ms", Environment.TickCount - iTime);

            formatter.PrintSuffixAndDump();

            // The total is skipped with --nototal, in XML mode, or when --file was given.
            if (!noTotal && !bIsXmlMode && bOutFileIsInvalid)
            {
                cmdNotifier.NotifyMessage(string.Empty);
                cmdNotifier.NotifyMessage(string.Format("{0}: {1}",
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Total),
                    iTotal));
            }

            return 0;
        }

        /// <summary>
        /// Prefers FindOutputDateFormat from the client config, falls back to OutputDateFormat, and
        /// returns null when both are null or empty.
        /// </summary>
        static string GetDefaultOutputDateFormat()
        {
            string outputDateFormat =
                ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;

            if (!string.IsNullOrEmpty(outputDateFormat))
                return outputDateFormat;

            outputDateFormat = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            return !string.IsNullOrEmpty(outputDateFormat) ? outputDateFormat : null;
        }

        static readonly ILog mLogQuery = 
            LogManager.GetLogger("FindQuery");

        public FindQueryCmd()
        {
        }
    }
}
