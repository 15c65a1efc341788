/*
 * Implements the fileinfo console command. It validates the options, builds the field list
 * (falling back to a default set) and rejects --format combined with --xml. It then reads the path
 * arguments, resolves the single workspace they belong to and computes one FileInfo per path
 * through FileInfoCmdImpl. The results are printed with the custom format, as XML, or in the
 * default layout, in that order of precedence. Option errors and an empty path list return 1. The
 * format/XML conflict throws, and success returns 0.
 */
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Fileinfo;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class FileInfoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FILEINFO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FILEINFO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FILEINFO");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Only the options in QUERY_PARAMS are accepted, and anything else is reported as an
            // error.
            if (!CheckCommandOptions.Check(cla, QUERY_PARAMS, out string error))
            {
                ((ICmdNotifier)this).NotifyError(error);
                return 1;
            }

            XmlOutputConfig xmlOutputConfig = GetXmlOutputConfig(cla);
            string outputFormat = cla[FORMAT_OUTPUTCONFIG];

            var fieldFilter = GetFieldsFilter(cla[FIELD_OUTPUTCONFIG]);
            // An omitted or empty --fields falls back to the default list. Entries that are
            // present are not checked against known field names here.
            if (fieldFilter == null || fieldFilter.Count == 0)
                fieldFilter = GetDefaultFields();

            // This conflict throws CmException instead of returning an exit code, and it is
            // checked before any path is read.
            if (xmlOutputConfig != null && outputFormat != null)
                throw new CmException("FORMAT_AND_XML_MODIFIERS_INCOMPATIBLE");

            var paths = ReadPaths(cla);

            if (paths.Count == 0)
            {
                ((ICmdNotifier)this).NotifyError(DoGetUsage());
                return 1;
            }

            // SingleWorkspaceChecker resolves the one workspace all the paths belong to, and that
            // workspace is used for every path.
            WorkspaceInfo wkInfo = SingleWorkspaceChecker.Check(paths, FileInfoCmd.MODE);

            // The flags decide which optional data FileInfoCmdImpl computes, such as lock info and
            // the head revision, which the FileInfoFlagsOperator checks gate.
            FileInfoFlags flags = FileInfoPrinter.GetFlagsFromOutputFormat(
                outputFormat, fieldFilter);

            FileInfoCmdImpl fileInfoImpl = new FileInfoCmdImpl(
                wkInfo, flags, this);

            var results = fileInfoImpl.GetFileInfos(paths);

            // When --format is given it wins. XML output is used only otherwise, and the plain
            // printer is the fallback.
            if (outputFormat != null)
            {
                FileInfoPrinter.PrintFormat(results, this, outputFormat);
                return 0;
            }

            if (xmlOutputConfig != null)
            {
                FileInfoPrinter.PrintXml(results, xmlOutputConfig, fieldFilter);
                return 0;
            }

            FileInfoPrinter.Print(results, this, fieldFilter);
            return 0;
        }

        static System.Collections.Generic.List<string> ReadPaths(CommandLineArguments cla)
        {
            // The mere presence of --symlink switches every path to GetSymLinkPath instead of
            // GetPath.
            bool bSymLinkMode = (cla[OPTION_SYMLINK] != null);

            System.Collections.Generic.List<string> paths = new System.Collections.Generic.List<string>();

            string path;
            while ((path = cla.ReadArgument()) != null)
            {
                path = bSymLinkMode ? Platform.GetSymLinkPath(path) : Platform.GetPath(path);
                paths.Add(path);
            }

            return paths;
        }

        static System.Collections.Generic.List<string> GetFieldsFilter(string fields)
        {
            if (string.IsNullOrEmpty(fields))
                return null;

            // Entries are split on commas and trimmed, e.g. "Size, Hash" gives "Size" and "Hash".
            // Empty entries such as the one after a trailing comma are kept as "".
            var fieldsList = new System.Collections.Generic.List<string>(fields.Split(','));
            for (int i = 0; i < fieldsList.Count; i++)
                fieldsList[i] = fieldsList[i].Trim();

            return fieldsList;
        }

        static System.Collections.Generic.List<string> GetDefaultFields()
        {
            // The default set includes no lock fields and no head changeset field.
            return new System.Collections.Generic.List<string>
            {
                "ClientPath", "RelativePath", "ServerPath", "Size", "Hash", "Owner",
                "RevisionChangeset", "Status", "Type", "Changelist",
                "IsUnderXlink", "UnderXlinkTarget", "UnderXlinkPath",
                "UnderXlinkWritable", "UnderXlinkRelative",
                "IsXlink", "XlinkTarget", "XlinkName", "XlinkWritable",
                "XlinkRelative", "RepSpec",
            };
        }

        const string MODE = "fileinfo";
        const string FORMAT_OUTPUTCONFIG = "--format";
        const string FIELD_OUTPUTCONFIG = "--fields";
        const string OPTION_SYMLINK = "--symlink";

        /// <summary>
        /// The options accepted by this command. Paths are read separately as plain arguments.
        /// </summary>
        static readonly string[] QUERY_PARAMS = new string[] {
            FORMAT_OUTPUTCONFIG, FIELD_OUTPUTCONFIG, "--xml", "--encoding", OPTION_SYMLINK };
    }
}
