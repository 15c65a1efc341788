/*
 * Adds burstc flags for cache handling, debug logging and guard asserts to the compiler server
 * options, and normalizes assembly inputs after parsing. ConfigureOption registers the flags,
 * Configure post-processes RootAssemblies and AssemblyFolders once the base parser has filled
 * them, and DumpTo writes the active flags back out in command-line form.
 */
using System;
using System.IO;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Diagnostics;
using Burst.Compiler.IL.Helpers;
using Burst.Compiler.IL.Server;
using Mono.Options;

namespace Burst.Burstc
{
    public class BurstcOptions : CompilerServerOptions
    {
        public const string BurstcSwitch = "+burstc";

        public bool ClearCache
        {
            get;
            set;
        }
        public bool NoCache
        {
            get;
            set;
        }
        public bool EnableDebugLogging
        {
            get;
            set;
        }

        public override void ConfigureOption(OptionSet options)
        {
            base.ConfigureOption(options);

            options.Add("debug-logging", "Enables debug logging", (string s) =>
            {
                EnableDebugLogging = true;
            });
            options.Add("no-cache", "Clears the caches before starting compilation and doesn't save the cache when finished", (string s) =>
            {
                NoCache = true;
            });
            options.Add("clear-cache", "Clears the cache before starting compilation", (string s) =>
            {
                ClearCache = true;
            });
            // Changes the global Guard state at parse time instead of storing a flag here, so
            // DumpTo reads it back from Guard.
            options.Add("enable-guard", "Enable guard asserts. Default false", (string s) =>
            {
                Guard.EnableOnReleaseBuild = true;
                Guard.Initialize();
            });
        }

        public override void Configure(string[] args, OptionSet options = null)
        {
            base.Configure(args, options);
            // Each root entry is replaced by the result of GetFileNameWithoutDllExeIfPresent,
            // while the original string in assemblyName is still used for the folder check.
            for (int i = 0; i < RootAssemblies.Count; i++)
            {
                string assemblyName = RootAssemblies[i];
                RootAssemblies[i] = DirectoryUtil.GetFileNameWithoutDllExeIfPresent(assemblyName);

                // For a rooted path ending in .dll in any letter case, such as "/libs/Game.DLL",
                // its directory "/libs" is added to AssemblyFolders if that exact string is not
                // already listed.
                if (Path.IsPathRooted(assemblyName) &&
                    Path.HasExtension(assemblyName) &&
                    Path.GetExtension(assemblyName).ToLowerInvariant() == ".dll")
                {
                    var folderPath = Path.GetDirectoryName(assemblyName);
                    if (!AssemblyFolders.Contains(folderPath))
                        AssemblyFolders.Add(folderPath);
                }
            }

            // Runs after the loop above, so every folder, including those just added, becomes an
            // absolute path; relative ones resolve against the current directory.
            for (int i = 0; i < AssemblyFolders.Count; i++)
            {
                AssemblyFolders[i] = Path.GetFullPath(AssemblyFolders[i]);
            }
        }


        /// <summary>
        /// Only flags that are on are written, each as its switch text after the base options.
        /// </summary>
        public override void DumpTo(TextWriter debugWriter)
        {
            base.DumpTo(debugWriter);

            if (EnableDebugLogging)
                debugWriter.WriteLine($"--debug-logging");
            if (NoCache)
                debugWriter.WriteLine($"--no-cache");
            if (ClearCache)
                debugWriter.WriteLine($"--clear-cache");
            if (Guard.EnableOnReleaseBuild)
                debugWriter.WriteLine($"--enable-guard");
        }
    }
}
