/*
 * Loads and saves the user's "open with" programs in openwith.conf in the user config folder, one
 * line per program. Save rewrites the whole file from the in-memory list. GetOpenWithOptions
 * parses it back and drops lines that do not parse. Both go through mLock.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Open
{
    public static class OpenWithDataStore
    {
        public static void Save(IList<OpenWithProgram> inMemoryConfig)
        {
            string savePath = UserConfigFolder.GetConfigFile(OPEN_WITH_FILE);
            lock (mLock)
            {
                // The false argument overwrites the file, so entries not in inMemoryConfig are
                // removed.
                using (StreamWriter sw = new StreamWriter(savePath, false))
                {
                    foreach (OpenWithProgram opwProgram in inMemoryConfig)
                    {
                        sw.WriteLine(GetLineForEntry(opwProgram));
                    }
                }
            }
        }

        public static IList<OpenWithProgram> GetOpenWithOptions()
        {
            string confPath = UserConfigFolder.GetConfigFile(OPEN_WITH_FILE);

            // A missing file means no programs are configured.
            if (!File.Exists(confPath))
                return new List<OpenWithProgram>();

            lock (mLock)
            {
                using (FileStream st = new FileStream(confPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return Read(st);
                }
            }
        }

        static string GetLineForEntry(OpenWithProgram item)
        {
            // Example: Header "Edit", Shortcut "Ctrl+E", Path "/usr/bin/vim", Arguments "@file"
            // give [Edit|Ctrl+E] "/usr/bin/vim" @file.
            string line =
                "[" +
                item.Header +
                ITEM_PROPERTIES_SEPARATOR +
                item.Shortcut +
                "] " +
                "\"" +
                item.Path +
                "\" " +
                item.Arguments;
            return line;
        }

        static IList<OpenWithProgram> Read(Stream st)
        {
            List<OpenWithProgram> ret = new List<OpenWithProgram>();

            using (StreamReader sr = new StreamReader(st))
            {
                string confEntry;
                while ((confEntry = sr.ReadLine()) != null)
                {
                    OpenWithProgram opwnProgram = GetProgramFromLine(confEntry);

                    if (opwnProgram == null)
                        continue;

                    ret.Add(opwnProgram);
                }
            }

            return ret;
        }

        static OpenWithProgram GetProgramFromLine(string line)
        {
            OpenWithProgram ret = new OpenWithProgram();
            // Group 1 is the text inside the brackets, group 2 the quoted path with no quotes
            // inside it, and group 3 everything after the space that follows the closing quote. A
            // line that does not match gives empty groups and so returns null below.
            Regex regEx = new Regex("\\[(.*)\\] \\\"([^\"]*)\\\" (.*)");
            Match match = regEx.Match(line);

            string headerWithShortcut = match.Groups[1].Value;
            if (string.IsNullOrEmpty(headerWithShortcut))
                return null;

            // Split on '|'. A program saved with a null Shortcut is written as "[Header|]" and
            // reads back with Shortcut "" rather than null.
            string[] headerParsed = headerWithShortcut.Split(ITEM_PROPERTIES_SEPARATOR);

            ret.Header = headerParsed[0];

            if (headerParsed.Length > 1)
                ret.SetShortcut(headerParsed[1]);

            ret.Path = match.Groups[2].Value;
            // A bracketed header with an empty quoted path is rejected.
            if (string.IsNullOrEmpty(ret.Path))
                return null;
            ret.Arguments = match.Groups[3].Value;
            // Entries with an empty argument string are kept with empty Arguments.
            return ret;
        }

        const string OPEN_WITH_FILE = "openwith.conf";

        const char ITEM_PROPERTIES_SEPARATOR = '|';

        static object mLock = new object();
    }
}
