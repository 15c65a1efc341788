/*
 * Builds the list of issue tracker extensions the client knows about and works out where each
 * one's DLL lives. ReadExistingExtensions starts from a fixed built-in list, appends name=path
 * entries from customextensions.conf in the application directory, wraps each entry in an
 * ExtensionConfigurationLoader and sorts them by name. A loader later turns its relative DLL path
 * into a full path under that same directory, using the current platform's separators.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Utils;

namespace Codice.Client.BaseCommands.IssueTracker
{
    public static class ExtensionConfigurationReader
    {
        /// <summary>
        /// Full display names used in the built-in list; lookups by name must use these full
        /// strings, not a short form.
        /// </summary>
        internal const string JIRA_FULL_NAME = "Atlassian JIRA";
        internal const string ONTIME_FULL_NAME = "Axosoft OnTime";

        /// <summary>
        /// The configuration file is read again on every call, so edits take effect at once. Custom
        /// entries come after the built-ins and are not deduplicated, so reusing a built-in name
        /// gives two loaders with that name.
        /// </summary>
        public static ExtensionConfigurationLoader[] ReadExistingExtensions()
        {
            string configFile = Path.Combine(
                GetExecutingAssemblyDirectory(), CONFIG_FILE);

            List<ExtensionConfigurationParams> extensions = GetHardCodedExtensionList();

            List<ExtensionConfigurationParams> customExtensions = LoadEntriesFromFile(configFile);
            if (customExtensions != null)
                extensions.AddRange(customExtensions);

            ExtensionConfigurationLoader[] result = new ExtensionConfigurationLoader[ extensions.Count ];
            for (int i = 0; i < result.Length; i++)
                result[i] = new ExtensionConfigurationLoader(extensions[i]);

            // Ordered by display name with culture-sensitive CompareTo, not by source; Array.Sort
            // is not stable, so equal names may land in either order.
            Array.Sort( result, delegate( ExtensionConfigurationLoader x, ExtensionConfigurationLoader y)
                        {
                            return x.GetName().CompareTo( y.GetName() );
                        });
            return result;
        }

        static List<ExtensionConfigurationParams> GetHardCodedExtensionList()
        {
            return new List<ExtensionConfigurationParams>
            {
                new ExtensionConfigurationParams("Bugzilla", "extensions/bugzilla/bugzillaextension.dll"),
                new ExtensionConfigurationParams("Rally", "extensions/rally/rallyextension.dll"),
                new ExtensionConfigurationParams("FogBugz", "extensions/fogbugz/fogbugzextension.dll"),
                new ExtensionConfigurationParams(JIRA_FULL_NAME, "extensions/jira/jiraextension.dll"),
                new ExtensionConfigurationParams("Mantis", "extensions/mantis/mantisextension.dll"),
                new ExtensionConfigurationParams(ONTIME_FULL_NAME, "extensions/ontime/ontimeextension.dll"),
                new ExtensionConfigurationParams("VersionOne", "extensions/versionone/versiononeextension.dll"),
                new ExtensionConfigurationParams("Trac", "extensions/trac/tracextension.dll"),  
                new ExtensionConfigurationParams("codeBeamer", "extensions/codebeamer/codebeamerextension.dll"),
                new ExtensionConfigurationParams("Polarion", "extensions/polarion/polarionextension.dll"),
            };
        }
        
        static List<ExtensionConfigurationParams> LoadEntriesFromFile( string fullFileName )
        {
            // A missing file yields null, while a file with no usable lines yields an empty list;
            // the caller handles both as no custom extensions.
            if (!File.Exists(fullFileName))
                return null;

            List<ExtensionConfigurationParams> result = new List<ExtensionConfigurationParams>();

            using (StreamReader sr = new StreamReader( fullFileName ))
            {
                string line;
                while ( (line = sr.ReadLine()) != null)
                {
                    // Lines starting with '#', empty lines and any line without '=' are skipped
                    // instead of being parsed.
                    if (line.StartsWith("#") || line == string.Empty || line.IndexOf( "=" ) == -1 )
                        continue; //skip the comment lines

                    // Only the first two pieces are used: "MyTracker = ext/my.dll" gives name
                    // "MyTracker" and path "ext/my.dll", while "a=b=c" takes "b" as the path and
                    // drops the rest.
                    string[] lineParts = line.Split("=".ToCharArray());
                    result.Add(new ExtensionConfigurationParams(lineParts[0].Trim(), lineParts[1].Trim()));
                }
            }
            return result;
        }
        
        static string GetExecutingAssemblyDirectory()
        {
            return ApplicationLocation.GetAppPath();
        }

        const string CONFIG_FILE = "customextensions.conf";
    }

    public class ExtensionConfigurationParams
    {
        public string ExtensionName;
        public string DllRelativePath;

        public ExtensionConfigurationParams(string extensionName, string dllRelativePath)
        {
            ExtensionName = extensionName;
            DllRelativePath = dllRelativePath;
        }
    }

    public class ExtensionConfigurationLoader
    {
        public ExtensionConfigurationLoader(ExtensionConfigurationParams configurationParams)
        {
            CodiceAssert.IsNotNull( configurationParams, "Can't load a Unity VCS extension without configuration parameters" );
            CodiceAssert.IsNotNull( configurationParams.ExtensionName, "Can't load a Unity VCS extension without a name" );
            CodiceAssert.IsNotNull( configurationParams.DllRelativePath, "Can't load a Unity VCS extension without its dll relative path" );
            
            mExtensionName = configurationParams.ExtensionName;
            mDllRelativePath = configurationParams.DllRelativePath;
        }

        public string GetName()
        {
            return mExtensionName;
        }

        public string GetExtensionDllFullPath()
        {
            // E.g. "/extensions/jira/jiraextension.dll" becomes
            // "extensions/jira/jiraextension.dll", then on Windows
            // "extensions\jira\jiraextension.dll". The leading separator must go because
            // Path.Combine returns a rooted second argument unchanged, which would drop the
            // application directory.
            string dllPath = RemoveFirstSeparator( mDllRelativePath );
            dllPath = AdjustSlashes( dllPath );
            return Path.Combine(GetExecutingAssemblyDirectory(), dllPath);
        }

        public override string ToString()
        {
            return mExtensionName;
        }

        string GetExecutingAssemblyDirectory()
        {
            return ApplicationLocation.GetAppPath();
        }

        string RemoveFirstSeparator(string relativePath)
        {
            if (relativePath == null)
                return null;            

           if (relativePath.Length == 0)
                return string.Empty;

            if (mDllRelativePath.StartsWith("\\") || mDllRelativePath.StartsWith("/"))
            {
                return relativePath.Substring( 1 );
            }

            return relativePath;
        }

        string AdjustSlashes(string dllRelativePath)
        {
            if ( dllRelativePath == null )
                return null;

            // Both slash styles map to the platform separator, so paths in the list or the file
            // may use either form.
            string pathSep = System.IO.Path.DirectorySeparatorChar.ToString();
            string result = dllRelativePath.Replace( "\\", pathSep );
            result = result.Replace("/", pathSep);
            return result;
        }
        string mExtensionName;
        string mDllRelativePath;
    }
}
