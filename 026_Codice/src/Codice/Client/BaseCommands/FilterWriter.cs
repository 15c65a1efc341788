/*
 * Edits the plain-text pattern files for the cloaked, ignored and hidden-changes filters, kept
 * either in the workspace root or in the user config folder. Each pattern has an opposite made by
 * adding or removing a leading '!'. Adding patterns first deletes their opposites from the file,
 * then appends the ones not already listed. Removing patterns deletes the opposites of the given
 * patterns, drops any request whose opposite was found, and sends the rest through the add path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public static class FilterWriter
    {
        public static void AddPatterns(
            string[] patterns,
            FilterTypes filterType,
            FilterMode mode,
            WorkspaceInfo wkInfo)
        {
            string configFile = GetConfigFile(filterType, mode, wkInfo);

            string[] oppositePatterns = GenerateOppositePatterns(patterns);

            // Removing opposites first keeps a pattern and its negation from both being in the
            // file: adding "!*.log" to a file holding "*.log" deletes "*.log", then appends
            // "!*.log".
            RemovePatterns(configFile, oppositePatterns);

            AddPatterns(configFile, patterns);
        }

        public static void RemovePatterns(
            string[] patterns,
            FilterTypes filterType,
            FilterMode mode,
            WorkspaceInfo wkInfo)
        {
            string configFile = GetConfigFile(filterType, mode, wkInfo);

            // Deletes file lines equal to the opposite of a requested pattern and returns each
            // opposite actually deleted, once per deleted line.
            var removedPatterns = RemovePatterns(configFile, GenerateOppositePatterns(patterns));

            List<string> remainingPatterns = new List<string>(patterns);

            // Example: patterns ["*.log", "bin"] and a file holding "!*.log". The code deletes
            // "!*.log", flips it back to "*.log" and drops that from the list, so only "bin" is
            // added. List.Remove takes out one occurrence per call.
            foreach (var oppositePattern in GenerateOppositePatterns(removedPatterns.ToArray()))
            {
                remainingPatterns.Remove(oppositePattern);
            }

            AddPatterns(remainingPatterns.ToArray(), filterType, mode, wkInfo);
        }

        /// <summary>
        /// Any other filter type yields null, which GetConfigFile rejects.
        /// </summary>
        public static string GetConfigFileName(FilterTypes filterType)
        {
            if (filterType == FilterTypes.Cloaked)
                return CloakedFilesFilter.PATTERNS_FILE_NAME;

            if (filterType == FilterTypes.Ignored)
                return IgnoredFilesFilter.PATTERNS_FILE_NAME;
            if (filterType == FilterTypes.HiddenChanges)
                return HiddenChangesFilesFilter.PATTERNS_FILE_NAME;

            return null;
        }

        static void AddPatterns(string configFile, string[] patterns)
        {
            if (patterns == null || patterns.Length == 0 || configFile == null)
                return;

            StreamWriter writer = null;
            FileStream stream = null;

            // Existing lines are read into a set before the file is opened. The set is not updated
            // while writing, so a pattern repeated in the input is appended once per occurrence.
            Hashtable configPatterns = BuildHash(FilterReader.ReadPatternLines(configFile));

            try
            {
                // Opening the stream in Append mode creates the file if needed.
                stream = new FileStream(
                    configFile, FileMode.Append, FileAccess.Write, FileShare.Read);

                writer = new StreamWriter(stream);

                foreach (string pattern in patterns)
                {
                    // Trimming happens before both the duplicate check and the write, so
                    // surrounding spaces never reach the file.
                    string trimmedPattern = pattern.Trim();
                    if (!configPatterns.ContainsKey(trimmedPattern))
                    {
                        writer.WriteLine(trimmedPattern);
                    }
                }
            }
            finally
            {
                // The writer is flushed and closed first so buffered lines reach the file. The
                // stream is also closed on its own, which covers a failure before the writer
                // existed.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Keeps only lines that differ from every given pattern and returns the matches.
        /// Comparison is exact and case-sensitive. A missing file or no patterns leaves disk
        /// untouched and returns an empty list.
        /// </summary>
        static List<string> RemovePatterns(string configFile, string[] patterns)
        {
            var removedPatterns = new List<string>();
            if (patterns == null || patterns.Length == 0 || configFile == null)
                return removedPatterns;

            if (!File.Exists(configFile))
                return removedPatterns;

            // Lines must be read before the truncating open below, which empties the file.
            List<string> configPatterns = FilterReader.ReadPatternLines(configFile);

            StreamWriter writer = null;
            FileStream stream = null;

            try
            {
                // Open the stream in Truncate mode means rewrite from scratch!
                stream = new FileStream(configFile,
                    FileMode.Truncate, FileAccess.Write, FileShare.Read);

                writer = new StreamWriter(stream);

                foreach (string configPattern in configPatterns)
                {
                    bool removed = false;
                    foreach (string pattern in patterns)
                    {
                        if (configPattern.Equals(pattern))
                        {
                            removed = true;
                            removedPatterns.Add(pattern);
                            break;
                        }
                    }

                    if (removed)
                        continue;

                    writer.WriteLine(configPattern);
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return removedPatterns;
        }

        static string[] GenerateOppositePatterns(string[] patterns)
        {
            string[] opposites = new string[patterns.Length];
            for (int i = 0; i < patterns.Length; i++)
            {
                opposites[i] = GenerateOppositePattern(patterns[i]);
            }
            return opposites;
        }

        /// <summary>
        /// "!bin" becomes "bin" and "bin" becomes "!bin"; null or empty input comes back unchanged.
        /// </summary>
        static string GenerateOppositePattern(string pattern)
        {
            if (String.IsNullOrEmpty(pattern))
                return pattern;

            if (pattern[0] == '!')
                return pattern.Remove(0, 1);

            return '!' + pattern;
        }

        /// <summary>
        /// The Hashtable serves as a set: only keys matter and every value is null.
        /// </summary>
        static Hashtable BuildHash(IList list)
        {
            Hashtable hash = new Hashtable(list.Count);
            foreach (object o in list)
            {
                hash[o] = null;
            }
            return hash;
        }

        /// <summary>
        /// CurrentWorkspace requires workspace info and uses its client path, AllWorkspaces uses
        /// the user config folder, and any other mode yields null.
        /// </summary>
        static string GetFolderForFilterMode(FilterMode mode, WorkspaceInfo wkInfo)
        {
            if (mode == FilterMode.CurrentWorkspace)
            {
                CmAssert.AssertIsNotNull(wkInfo);
                return wkInfo.ClientPath;
            }

            if (mode == FilterMode.AllWorkspaces)
            {
                return UserConfigFolder.GetFolder();
            }

            return null;
        }

        static string GetConfigFile(
            FilterTypes filterType,
            FilterMode mode,
            WorkspaceInfo wkInfo)
        {
            string configFolder =
                GetFolderForFilterMode(mode, wkInfo);

            string configFileName =
                GetConfigFileName(filterType);

            CodiceAssert.IsNotNull(configFolder,
                "Config folder for filter cannot be null");

            CodiceAssert.IsNotNull(configFileName,
                "Config file for filter cannot be null");

            return Path.Combine(configFolder, configFileName);
        }
    }
}
