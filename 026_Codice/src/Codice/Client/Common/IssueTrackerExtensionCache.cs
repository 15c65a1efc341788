/*
 * Loads an issue tracker extension once per workspace path or repository and keeps it in a
 * process-wide dictionary. Both public entry points pass a cache key and a delegate that turns a
 * config file name into its path for that workspace or repository. Get returns the cached object
 * or calls Load under a lock. Load takes the first listed extension assembly, creates its factory,
 * reads the stored XML configuration and builds the extension. Any step that finds nothing falls
 * back to an object with no extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Config;
using Codice.Client.IssueTracker;

namespace Codice.Client.Common
{
    /// <summary>
    /// The issue tracker of a workspace or repository: the extension that client.conf lists,
    /// loaded once per workspace path or repository with the configuration that the global
    /// config stores for it. With no extension listed, an IssueTrackerExtension with none.
    /// </summary>
    public static class IssueTrackerExtensionCache
    {
        /// <summary>
        /// Keyed by the workspace path string as given, so the ordinal dictionary treats two
        /// spellings of one path as separate entries.
        /// </summary>
        public static IssueTrackerExtension GetIssueTracker(
            IGlobalConfig globalConfig, string wkPath)
        {
            // The delegate only runs on a cache miss, so the config path is resolved once per key.
            return Get(wkPath, delegate(string configFile)
            {
                return globalConfig.GetGlobalConfigFileNameForWorkspace(
                    wkPath, CONFIG_FOLDER, configFile, true);
            });
        }

        public static IssueTrackerExtension GetIssueTracker(
            IGlobalConfig globalConfig, RepositorySpec repSpec)
        {
            // Keyed by repSpec.ToString(), in the same dictionary as the workspace paths.
            return Get(repSpec.ToString(), delegate(string configFile)
            {
                return globalConfig.GetGlobalConfigFileNameForRepository(
                    repSpec, CONFIG_FOLDER, configFile, true);
            });
        }

        delegate string GetConfigFilePath(string configFile);

        static IssueTrackerExtension Get(string key, GetConfigFilePath getConfigFilePath)
        {
            // Lookup and load both run inside the lock, so concurrent callers for one key load it
            // once, but a slow load also blocks callers for other keys.
            lock (mCache)
            {
                IssueTrackerExtension result;
                if (mCache.TryGetValue(key, out result))
                    return result;

                // An object with no extension is cached too, so that key is not looked up again.
                // If Load throws, nothing is stored and the next call retries.
                result = Load(getConfigFilePath);
                mCache[key] = result;
                return result;
            }
        }

        static IssueTrackerExtension Load(GetConfigFilePath getConfigFilePath)
        {
            // This one object answers every failed step and also gives access to the instance
            // method that loads the factory.
            IssueTrackerExtension none = new IssueTrackerExtension(null, null);

            string assemblyFile = GetExtensionAssemblyFile();
            if (string.IsNullOrEmpty(assemblyFile) || !File.Exists(assemblyFile))
                return none;

            IPlasticIssueTrackerExtensionFactory factory =
                none.GetIssueTrackerExtensionFactory(assemblyFile);
            if (factory == null)
                return none;

            // The stored configuration is named after the assembly, so tracker.dll is read from
            // tracker.conf in the issuetracker folder. When that file is absent, GetConfiguration
            // receives null.
            IssueTrackerConfiguration configuration = factory.GetConfiguration(
                ReadStoredConfiguration(getConfigFilePath(
                    Path.GetFileNameWithoutExtension(assemblyFile) + ".conf")));

            return new IssueTrackerExtension(
                factory.GetIssueTrackerExtension(configuration), configuration);
        }

        static string GetExtensionAssemblyFile()
        {
            // Only the first extension with an assembly file counts, and any later ones are
            // ignored.
            ExtensionConfig[] extensions = ClientConfig.Get().GetExtensions();
            if (extensions == null)
                return null;

            foreach (ExtensionConfig extension in extensions)
            {
                if (!string.IsNullOrEmpty(extension.AssemblyFile))
                    return extension.AssemblyFile;
            }

            return null;
        }

        static IssueTrackerConfiguration ReadStoredConfiguration(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            // Malformed XML makes Deserialize throw InvalidOperationException, which reaches the
            // caller of Get with nothing cached.
            using (FileStream stream = File.OpenRead(path))
            {
                return (IssueTrackerConfiguration)new XmlSerializer(
                    typeof(IssueTrackerConfiguration)).Deserialize(stream);
            }
        }

        const string CONFIG_FOLDER = "issuetracker";

        /// <summary>
        /// Entries are never removed, so they last for the process.
        /// </summary>
        static readonly Dictionary<string, IssueTrackerExtension> mCache =
            new Dictionary<string, IssueTrackerExtension>();
    }
}
