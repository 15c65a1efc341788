/*
 * Holds the persistent server's command-line options: the same cache, debug logging and guard
 * flags as burstc, plus the named pipe or Unix socket used to talk to the client. ConfigureOption
 * registers the flags and DumpTo writes the active ones back in command-line form; unlike burstc,
 * assembly inputs are not post-processed.
 */
using System.IO;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Server;
using Mono.Options;

namespace Burst.PersistentServer
{
    public class PersistentServerOptions : CompilerServerOptions
    {
        public const string PersistentServerSwitch = "+persistentserver";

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

        public string NamedPipeOrUnixSocket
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
            // Changes the global Guard state at parse time; DumpTo reads it back from Guard rather
            // than from this object.
            options.Add("enable-guard", "Enable guard asserts. Default false", (string s) =>
            {
                Compiler.IL.Diagnostics.Guard.EnableOnReleaseBuild = true;
                Compiler.IL.Diagnostics.Guard.Initialize();
            });
            // In Mono.Options the trailing "=" makes the option require a value, which is stored
            // exactly as given.
            options.Add("named-pipe-or-unix-socket=", "Named pipe or Unix socket for communication with client", s =>
            {
                NamedPipeOrUnixSocket = s;
            });
        }

        public override void DumpTo(TextWriter debugWriter)
        {
            base.DumpTo(debugWriter);

            if (EnableDebugLogging)
                debugWriter.WriteLine($"--debug-logging");
            if (NoCache)
                debugWriter.WriteLine($"--no-cache");
            if (ClearCache)
                debugWriter.WriteLine($"--clear-cache");
            if (Compiler.IL.Diagnostics.Guard.EnableOnReleaseBuild)
                debugWriter.WriteLine($"--enable-guard");
            // Written only when a value was given, as a single switch with the value appended.
            if (!string.IsNullOrEmpty(NamedPipeOrUnixSocket))
                debugWriter.WriteLine($"--named-pipe-or-unix-socket={NamedPipeOrUnixSocket}");
        }
    }
}
