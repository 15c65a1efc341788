using System;
using System.IO;

namespace Codice.Client.Common
{
    /// <summary>
    /// Finds the spreadsheet compare tool that Office installs on Windows and builds its command
    /// line. The tool reads the two files to compare from a list file.
    /// </summary>
    public static class GetSpreadsheetCompare
    {
        public const string EXCEL_EXTENSIONS = ".xls;.xlsx;.xlsm;.xlsb";

        public static bool FoundSpreadsheetCompareExe()
        {
            return FindExe() != null;
        }

        /// <summary>
        /// Writes the list file with both paths and gives the command that compares them;
        /// listFilePath gets the list file, which the caller may delete afterwards.
        /// </summary>
        public static string Command(string leftFile, string rightFile, ref string listFilePath)
        {
            string exePath = FindExe();
            if (exePath == null)
                throw new FileNotFoundException(EXE_NAME);

            listFilePath = Path.GetTempFileName();
            File.WriteAllLines(listFilePath, new string[] { leftFile, rightFile });

            return string.Format("\"{0}\" \"{1}\"", exePath, listFilePath);
        }

        static string FindExe()
        {
            foreach (Environment.SpecialFolder folder in PROGRAM_FILES)
            {
                string programFiles = Environment.GetFolderPath(folder);
                if (string.IsNullOrEmpty(programFiles))
                    continue;

                foreach (string officeDir in OFFICE_DIRS)
                {
                    string candidate = Path.Combine(
                        Path.Combine(programFiles, officeDir), Path.Combine("DCF", EXE_NAME));

                    if (File.Exists(candidate))
                        return candidate;
                }
            }

            return null;
        }

        static readonly Environment.SpecialFolder[] PROGRAM_FILES = new Environment.SpecialFolder[]
        {
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86
        };

        static readonly string[] OFFICE_DIRS = new string[]
        {
            @"Microsoft Office\root\Office16",
            @"Microsoft Office\Office16",
            @"Microsoft Office\Office15"
        };

        const string EXE_NAME = "SPREADSHEETCOMPARE.EXE";
    }
}
