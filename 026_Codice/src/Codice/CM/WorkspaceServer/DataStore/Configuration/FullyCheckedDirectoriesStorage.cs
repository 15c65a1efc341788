/*
 * Persists, per workspace, the set of directories marked as fully checked, as a text file with one
 * "mountId:itemId" line per directory. Save removes duplicates with FullyCheckedDirectoryComparer
 * and then overwrites the file. Load reads the file back, skipping malformed lines. When a mount
 * id turns out to be in an older, Guid-based format, Load reparses the whole file through
 * OldFormatMountPointIdResolver and rewrites it in the current format. As a result, later loads
 * read the current format directly.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands.Mount;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore.Configuration
{
    public static class FullyCheckedDirectoriesStorage
    {
        public static void Save(WorkspaceInfo wkInfo, List<FullyCheckedDirectory> dirs)
        {
            // The comparer decides what counts as a duplicate, so two entries it considers equal
            // are written only once.
            HashSet<FullyCheckedDirectory> dirsToStore = new HashSet<FullyCheckedDirectory>(
                dirs, new FullyCheckedDirectoryComparer());
            foreach (var dir in dirs)
            {
                dirsToStore.Add(dir);
            }

            string filePath = GetConfigFilePath(wkInfo);

            Save(filePath, dirsToStore);
        }

        public static List<FullyCheckedDirectory> Load(WorkspaceInfo wkInfo)
        {
            string filePath = GetConfigFilePath(wkInfo);
            // A workspace that never saved any directories gets an empty list rather than an
            // error.
            if (!File.Exists(filePath))
                return new List<FullyCheckedDirectory>(0);

            try
            {
                return Load(filePath);
            }
            catch (NotSupportedException)
            {
                // MountPointIdParser.Parse signals the legacy format with NotSupportedException,
                // which ParseLine rethrows so that it reaches this handler.
                mLog.InfoFormat("The fully checked directories for workspace {0} are stored with and old version.",
                    wkInfo.ClientPath);

                List<FullyCheckedDirectory> dirs = LoadWithOldFormat(filePath,
                    OldFormatMountPointIdResolver.Build(wkInfo));

                // Rewriting the file in the current format means this conversion runs once instead
                // of on every load.
                Save(filePath, dirs);
                return dirs;
            }
        }

        public static string GetConfigFilePath(WorkspaceInfo wkInfo)
        {
            string wkConfigPath = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);
            return Path.Combine(wkConfigPath, PLASTIC_WORKSPACE_FULLYCHECKED_CONFIG);
        }

        static void Save(string filePath, IEnumerable<FullyCheckedDirectory> dirs)
        {
            // StreamWriter with only a path truncates any existing file, so the file always holds
            // exactly the given set.
            using (TextWriter writer = new StreamWriter(filePath))
            {
                foreach (FullyCheckedDirectory dir in dirs)
                {
                    writer.WriteLine(MountPointIdParser.GetString(dir.MountId)
                        + SEPARATOR_CHAR + dir.ItemId);
                }
            }
        }

        static List<FullyCheckedDirectory> Load(string filePath)
        {
            List<FullyCheckedDirectory> result = new List<FullyCheckedDirectory>();
            using (TextReader reader = new StreamReader(filePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    FullyCheckedDirectory dir = ParseLine(line);
                    if (dir == null)
                    {
                        // Malformed lines are dropped silently, so one bad line does not discard
                        // the rest of the file.
                        continue;
                    }

                    result.Add(dir);
                }
            }

            return result;
        }

        static FullyCheckedDirectory ParseLine(string line)
        {
            string[] fields = GetLineFields(line);
            // Exactly two fields are required; a line such as "x:1:2" yields three and is ignored.
            if (fields.Length != 2)
                return null;

            FullyCheckedDirectory result = new FullyCheckedDirectory();
            try
            {
                result.MountId = MountPointIdParser.Parse(fields[0]);
                if (result.MountId == null)
                    return null;
            }
            catch (NotSupportedException)
            {
                // This is rethrown, not swallowed by the catch-all below, so that Load can switch
                // to the old-format path. Any other parse error only drops the line.
                throw;
            }
            catch
            {
                return null;
            }

            if (!long.TryParse(fields[1], out result.ItemId))
                return null;

            return result;
        }

        static List<FullyCheckedDirectory> LoadWithOldFormat(
            string filePath,
            OldFormatMountPointIdResolver mountPointIdResolver)
        {
            List<FullyCheckedDirectory> result = new List<FullyCheckedDirectory>();
            using (TextReader reader = new StreamReader(filePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    FullyCheckedDirectory dir = ParseOldFormatLine(line, mountPointIdResolver);
                    if (dir == null)
                    {
                        continue;
                    }

                    result.Add(dir);
                }
            }

            return result;
        }

        static FullyCheckedDirectory ParseOldFormatLine(
            string line,
            OldFormatMountPointIdResolver mountPointResolver)
        {
            string[] fields = GetLineFields(line);
            if (fields.Length != 2)
                return null;

            FullyCheckedDirectory result = new FullyCheckedDirectory();
            try
            {
                // In the old format the first field is a Guid. The resolver maps it to a mount
                // point id, and a null result or an unparsable Guid drops the line.
                result.MountId = mountPointResolver.GetMountPointId(new Guid(fields[0]));
                if (result.MountId == null)
                    return null;
            }
            catch
            {
                return null;
            }

            if (!long.TryParse(fields[1], out result.ItemId))
                return null;

            return result;
        }

        static string[] GetLineFields(string line)
        {
            line = line.Trim();
            // Trimming first and removing empty entries lets a line such as " x::42 " still split
            // into the two fields "x" and "42".
            return line.Split(new char[] { SEPARATOR_CHAR }, StringSplitOptions.RemoveEmptyEntries);
        }

        const char SEPARATOR_CHAR = ':';
        const string PLASTIC_WORKSPACE_FULLYCHECKED_CONFIG = "plastic.fullycheckeddirectories";

        static readonly ILog mLog = LogManager.GetLogger("FullyCheckedDirectoriesStorage");
    }
}
