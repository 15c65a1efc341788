/*
 * Converts an issue tracker's old XML settings file into an IssueTrackerConfiguration and then
 * moves that file aside. GetLegacyConfiguration picks a per-tracker parser by name.
 * LoadLocalConfig reads and deserializes a file, backing it up only after a successful read.
 * ToConfiguration and Parameter build the resulting configuration and append the two shared prefix
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Codice.Client.IssueTracker;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    internal static class LegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration(string issueTrackerName)
        {
            // Matching ignores case through ToLower; an unknown name returns null, and a null name
            // throws.
            switch (issueTrackerName.ToLower())
            {
                case "jira":
                    return JiraLegacyConfigurationParser.GetLegacyConfiguration();
                case "bugzilla":
                    return BugZillaLegacyConfigurationParser.GetLegacyConfiguration();
                case "fogbugz":
                    return FogBugZLegacyConfigurationParser.GetLegacyConfiguration();
                case "mantis":
                    return MantisLegacyConfigurationParser.GetLegacyConfiguration();
                case "codebeamer":
                    return CodeBeamerLegacyConfigurationParser.GetLegacyConfiguration();
                case "trac":
                    return TracLegacyConfigurationParser.GetLegacyConfiguration();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns the settings every legacy file holds, plus the tracker's own ones, into a
        /// configuration.
        /// </summary>
        internal static IssueTrackerConfiguration ToConfiguration(
            ExtensionWorkingMode workingMode, string branchPrefix, string attributePrefix,
            params IssueTrackerConfigurationParameter[] parameters)
        {
            // Tracker-specific parameters come first and the shared ones are appended, so the list
            // always ends with BranchPrefix, then AttributePrefix.
            List<IssueTrackerConfigurationParameter> result =
                new List<IssueTrackerConfigurationParameter>(parameters);
            result.Add(Parameter("BranchPrefix", branchPrefix,
                IssueTrackerConfigurationParameterType.BranchPrefix));
            result.Add(Parameter("AttributePrefix", attributePrefix,
                IssueTrackerConfigurationParameterType.Text));
            return new IssueTrackerConfiguration(workingMode, result);
        }

        internal static IssueTrackerConfigurationParameter Parameter(
            string name, string value, IssueTrackerConfigurationParameterType type)
        {
            return new IssueTrackerConfigurationParameter(name, value, type, false);
        }

        internal static T LoadLocalConfig<T>(string configfile)
        {
            string xmlConfigFile = ConfigFileLocation.GetConfigFilePath(configfile);

            // A missing path or file yields default(T), which is null for class types, and no
            // backup is attempted.
            if (xmlConfigFile == null || !File.Exists(xmlConfigFile))
                return default(T);

            T result = default(T);
            try
            {
                using (StreamReader reader = new StreamReader(xmlConfigFile))
                {
                    result = DeserializeConfig<T>(reader);
                }
            }
            catch (Exception e)
            {
                // Read or parse failures are logged at info level and return default(T) before the
                // backup step, so the file stays where it was.
                mLog.InfoFormat("Unable to load legacy configuration file '{0}': {1}",
                    xmlConfigFile, e.Message);
                return default(T);
            }

            // Once the move succeeds, a later call finds no file and returns default(T), so the
            // legacy settings are read only once.
            MoveLegacyFileToBackup(xmlConfigFile);

            return result;
        }

        static T DeserializeConfig<T>(TextReader reader)
        {
            // XmlSerializer requires T to be public with a parameterless constructor.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }

        static void MoveLegacyFileToBackup(string filePath)
        {
            if (!File.Exists(filePath))
                return;

            try
            {
                // Copy with overwrite, then delete: an older .bkp is replaced, and if the delete
                // fails the original stays beside its copy and the error is only logged.
                string localConfigBackupPath = filePath + ".bkp";
                File.Copy(filePath, localConfigBackupPath, true);
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Unable to rename legacy configuration file '{0}': {1}",
                    filePath, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}",
                        Environment.NewLine, ex.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("IssueTracker");
    }
}
