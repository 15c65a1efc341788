/*
 * Decides whether a revision should be compared with the default spreadsheet compare tool. It
 * answers yes only on Windows, for a binary file whose name matches the Excel extensions, when no
 * configured tool claims that extension and the compare executable is found. Each check returns
 * false as soon as it fails.
 */
namespace Codice.Client.Common
{
    using System;
    using System.IO;

    using Codice.CM.Common;
    using Codice.Utils;

    public static class SpreadsheetCompare
    {
        public static bool ShouldUseDefaultXlsxTool(
           ToolData[] tools,
           EnumRevisionType type,
           string file)
        {
            if (!PlatformIdentifier.IsWindows())
                return false;

            if (type != EnumRevisionType.enBinaryFile)
                return false;

            if (string.IsNullOrEmpty(file))
                return false;

            string fileName = System.IO.Path.GetFileName(file);
            if (!ToolExtensionMatcher.IsMatch(fileName, GetSpreadsheetCompare.EXCEL_EXTENSIONS))
                return false;

            if (IsToolConfiguredForFile(tools, fileName))
                return false;

            if (!GetSpreadsheetCompare.FoundSpreadsheetCompareExe())
                return false;

            return true;
        }

        /// <summary>
        /// A null tool array means no tool is configured. Otherwise the file's extension, including
        /// its dot, is checked against every tool.
        /// </summary>
        static bool IsToolConfiguredForFile(ToolData[] tools, string fileName)
        {
            if (tools == null)
                return false;

            string extension = System.IO.Path.GetExtension(fileName);

            foreach (ToolData tool in tools)
            {
                if (ContainsFileExtension(tool.FileExtensions, extension))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Splits the tool's list on semicolons and compares each entry to the extension, ignoring
        /// case. For example, ".xls;.XLSX" matches "Book.xlsx" because GetExtension yields ".xlsx".
        /// </summary>
        static bool ContainsFileExtension(string toolExtensions, string extension)
        {
            string[] extensions = toolExtensions.Split(';');

            foreach (string ext in extensions)
            {
                if (ext.Equals(extension, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
