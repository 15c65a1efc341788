using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Codice.Client.Common.Logging
{
    /// <summary>
    /// This class provides help to find log files defined in log configurations.
    /// Since the value defined in the log configuration is an xpath query, this class
    /// will return all log files found for the given query.
    /// </summary>
    public class LogFileFinder
    {
        /// <summary>
        /// Returns an empty list when the config file is missing. A malformed XML file throws.
        /// </summary>
        public static List<string> GetLoggingPaths(string logConfigFile)
        {
            List<string> logFiles = new List<string>();

            if (!File.Exists(logConfigFile))
                return logFiles;

            XmlDocument document = new XmlDocument();
            // No external entities or DTDs are fetched while loading the config.
            document.XmlResolver = null;
            document.Load(logConfigFile);

            XmlNodeList xmlNfiles = document.DocumentElement.SelectNodes(
                FILE_APPENDER_XPATH_QUERY);

            if (xmlNfiles == null)
                return logFiles;

            foreach (XmlNode node in xmlNfiles)
            {
                XmlAttribute attrValue = node.Attributes["value"];

                if (attrValue == null)
                    continue;

                if (string.IsNullOrEmpty(attrValue.InnerText))
                    continue;

                string path = ExpandEnvironmentVariables(attrValue.InnerText);
                logFiles.Add(path);
            }

            return logFiles;
        }

        /// <summary>
        /// Only ${NAME} syntax is expanded. Unknown variables stay literal, and the replacement is
        /// case-sensitive on the name.
        /// </summary>
        static string ExpandEnvironmentVariables(string path)
        {
            foreach (System.Collections.DictionaryEntry item in Environment.GetEnvironmentVariables())
            {
                string variable = "${" + item.Key + "}";
                path = path.Replace(variable, item.Value as string);
            }

            return path;
        }

        const string FILE_APPENDER_XPATH_QUERY = "/log4net/appender/file";
    }
}
