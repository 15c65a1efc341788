// Stand-in for the compile server's options: the ahead-of-time settings plus what a server compilation names (root
// assemblies, folders, threads, cache, compilation id), and their transfer to the server as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burst.Compiler.IL.Aot;
using Mono.Options;

namespace Burst.Compiler.IL.Server
{
    public class CompilerServerOptions : AotCompilerOptions
    {
        public List<string> RootAssemblies { get; } = new List<string>();
        public List<string> AssemblyFolders { get; } = new List<string>();
        public int? Threads { get; set; }
        public string CacheDirectory { get; set; }
        public bool LogTimings { get; set; }
        public CompilationId CompilationId { get; set; } = new CompilationId(null);

        public override void ConfigureOption(OptionSet options)
        {
            base.ConfigureOption(options);
            options.Add("root-assembly=", "Assemblies to find the entry points in (names or paths), separated by semicolons", s => RootAssemblies.AddRange(Split(s)));
            options.Add("assembly-folder=", "Folders to find assemblies in, separated by semicolons", s => AssemblyFolders.AddRange(Split(s)));
            options.Add("threads=", "The number of compiler threads", s => Threads = int.Parse(s));
            options.Add("cache-directory=", "The folder of the compilation cache", s => CacheDirectory = s);
            options.Add("log-timings", "Prints the timings", s => LogTimings = s != null);
            options.Add("compilation-id=", "The id of the compilation; ids that start with 'editor' are editor compilations, others player ones", s => CompilationId = new CompilationId(s));
        }

        public override void DumpTo(TextWriter writer)
        {
            DumpServerOptions(writer);
        }

        void DumpServerOptions(TextWriter writer)
        {
            base.DumpTo(writer);
            foreach (var rootAssembly in RootAssemblies) writer.WriteLine($"--root-assembly={rootAssembly}");
            foreach (var folder in AssemblyFolders) writer.WriteLine($"--assembly-folder={folder}");
            if (Threads != null) writer.WriteLine($"--threads={Threads}");
            if (CacheDirectory != null) writer.WriteLine($"--cache-directory={CacheDirectory}");
            if (LogTimings) writer.WriteLine("--log-timings");
            if (CompilationId.Value != null) writer.WriteLine($"--compilation-id={CompilationId.Value}");
        }

        /// <summary>A copy holding only what the server itself reads, without the options of a derived tool.</summary>
        public CompilerServerOptions ToCompilerServerOptions()
        {
            var writer = new StringWriter();
            DumpServerOptions(writer);
            return FromTransferrableString(writer.ToString());
        }

        public string ToTransferrableString()
        {
            var writer = new StringWriter();
            DumpTo(writer);
            return writer.ToString();
        }

        public static CompilerServerOptions FromTransferrableString(string text)
        {
            var options = new CompilerServerOptions();
            options.Configure(text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            return options;
        }

        static IEnumerable<string> Split(string value) => value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());
    }

    public sealed class CompilationId
    {
        public CompilationId(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public bool IsPlayerCompilationId => Value == null || !Value.StartsWith("editor", StringComparison.OrdinalIgnoreCase);
    }
}
