/*
 * Collects the command line into lists and flags through Mono.Options, on top of the compiler
 * options of the base class, and lets one run describe several method groups. Option callbacks run
 * in command-line order, so --group calls PushGroup with whatever types and methods were seen
 * before it. PushGroup clones the current options, then clears types and methods for the next
 * group. Clone copies every list, so a group and the live options never share one. DumpTo writes
 * the base options and some of these back as command-line text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burst.Compiler.IL.Aot;
using Mono.Options;

namespace Burst.Bcl
{
    /// <summary>
    /// The options of the command line. The compiler settings (platform, targets, float modes, output...) come from
    /// <see cref="AotCompilerOptions"/>, so the options are handed to the compiler as they are.
    /// </summary>
    public class BclOptions : AotCompilerOptions
    {
        /// <summary>
        /// Null means the getter derives the name from the output path.
        /// </summary>
        private string _pinvokeNameToPatch;

        public List<string> Assemblies { get; private set; } = new List<string>();
        public List<string> AssemblyFolders { get; private set; } = new List<string>();
        public List<string> Types { get; private set; } = new List<string>();
        public List<string> Methods { get; private set; } = new List<string>();
        public List<string> RootAssemblies { get; private set; } = new List<string>();
        public List<string> PdbSearchPaths { get; private set; } = new List<string>();

        /// <summary>Option groups closed by --group; each is compiled as its own method group.</summary>
        public List<BclOptions> Groups { get; private set; } = new List<BclOptions>();

        public bool IncludeRootAssemblyReferences { get; set; } = true;
        public BclOutputMode OutputMode { get; set; }
        public string CacheDirectory { get; set; }
        public bool ValidateExternalToolChain { get; set; }
        public bool Warmup { get; set; }
        public bool OnlyListMethods { get; set; }
        public bool Verbose { get; set; }
        public bool LogTimings { get; set; }
        public string PatchedAssembliesOutputFolder { get; set; }
        public bool EnableJobMarshalling { get; set; }
        public bool OnlyStaticMethods { get; set; }
        public bool AlwaysCreateOutput { get; set; }
        public string MethodPrefix { get; set; } = "burst_";
        public string ExecuteMethodNameToFind { get; set; } = "Execute";
        public int Threads { get; set; } = Environment.ProcessorCount;
        public int ChunkSize { get; set; } = 16;

        /// <summary>The native library that patched methods call; by default the library that the link writes.</summary>
        public string PinvokeNameToPatch
        {
            // Derived on each read, so it follows later changes to the output path or platform;
            // for example an output path "out/burst.o" with the extension "dll" gives "burst.dll".
            // Assigning null restores the derived name.
            get => _pinvokeNameToPatch ?? Path.GetFileName(Path.ChangeExtension(GetObjectOutputPath(), AotNativeLink.GetLibraryExtension(Platform)));
            set => _pinvokeNameToPatch = value;
        }

        public override void ConfigureOption(OptionSet options)
        {
            // List options append rather than replace, so repeated --assembly options add up, and
            // "a.dll;b.dll" yields two entries.
            options.Add("assembly=", "Assemblies to compile methods from, separated by semicolons", s => Assemblies.AddRange(Split(s)));
            options.Add("assembly-folder=", "Folders to find assemblies in, separated by semicolons", s => AssemblyFolders.AddRange(Split(s)));
            // One type per use, with no semicolon splitting, unlike --method.
            options.Add("type=", "A type whose public static methods are compiled", s => Types.Add(s));
            options.Add("method=", "Methods to compile, separated by semicolons, each as printed in the method listing: <Method>[--<LinkName>]", s => Methods.AddRange(Split(s)));
            options.Add("root-assembly=", "Assemblies to find jobs and [BurstCompile] static methods in, separated by semicolons", s => RootAssemblies.AddRange(Split(s)));
            // The trailing colon makes the value optional: a bare option passes null and means
            // true, and a given value goes through bool.Parse, which throws FormatException on
            // anything but true or false in any case.
            options.Add("include-root-assembly-references:", "Also compiles what the references of the root assemblies hold. Default true", s => IncludeRootAssemblyReferences = s == null || bool.Parse(s));
            options.Add("output-mode=", "SingleLibrary (default) or LibraryPerJob", s => OutputMode = ParseEnum<BclOutputMode>(s, "--output-mode"));
            options.Add("cache-directory=", "Reuses the libraries of this cache folder for unchanged jobs, and stores new ones in it", s => CacheDirectory = s);
            // A switch is on when Mono.Options passes a value, as for
            // "--validate-external-tool-chain" or with a trailing "+"; a trailing "-" passes null,
            // which turns it off.
            options.Add("validate-external-tool-chain", "Checks that the tool chain for --platform is available", s => ValidateExternalToolChain = s != null);
            // The value is ignored, so "--group-" also closes a group. Only types and methods are
            // cleared, so assemblies and flags given earlier carry into later groups too.
            options.Add("group", "Closes the methods and types given so far into a group; the following ones start a new group", s => PushGroup());
            options.Add("warmup", "Runs the whole build once before the measured build", s => Warmup = s != null);
            options.Add("only-list-methods", "Lists the methods that would be compiled, without compiling", s => OnlyListMethods = s != null);
            options.Add("verbose", "Prints each compiled method", s => Verbose = s != null);
            options.Add("log-timings", "Prints the timings of each step", s => LogTimings = s != null);
            options.Add("pdb-search-paths=", "Folders to find debug symbols in, separated by semicolons", s => PdbSearchPaths.AddRange(Split(s)));
            options.Add("patch-assemblies-into=", "Writes the assemblies with compiled methods turned into native calls into this folder", s => PatchedAssembliesOutputFolder = s);
            options.Add("pinvoke-name=", "The native library that patched methods call. Default: the linked library", s => PinvokeNameToPatch = s);
            options.Add("enable-job-marshalling", "Generates marshalling of job data for the DOTS runtime when patching", s => EnableJobMarshalling = s != null);
            options.Add("only-static-methods", "Compiles static methods only, not jobs", s => OnlyStaticMethods = s != null);
            options.Add("always-create-output", "Writes an empty library when no method is found", s => AlwaysCreateOutput = s != null);
            options.Add("method-prefix=", "The prefix of the link names. Default burst_", s => MethodPrefix = s);
            options.Add("execute-method-name=", "The name of the method a job producer runs a job with. Default Execute", s => ExecuteMethodNameToFind = s);
            // int.Parse throws on text that is not a number, and there is no range check, so zero
            // or negative counts are kept as given.
            options.Add("threads=", "The number of threads. Default: the number of processors", s => Threads = int.Parse(s));
            options.Add("chunk-size=", "The number of methods compiled together. Default 16", s => ChunkSize = int.Parse(s));
            // The base options are added after these. OptionSet throws ArgumentException on a
            // duplicate name, so no name here may repeat one of the base class.
            base.ConfigureOption(options);
        }

        /// <summary>
        /// Of this class's settings, only the assemblies, assembly folders, root assemblies and
        /// output mode are written, after the base class's lines.
        /// </summary>
        public override void DumpTo(TextWriter writer)
        {
            base.DumpTo(writer);
            foreach (var assembly in Assemblies) writer.WriteLine($"--assembly={assembly}");
            foreach (var folder in AssemblyFolders) writer.WriteLine($"--assembly-folder={folder}");
            foreach (var rootAssembly in RootAssemblies) writer.WriteLine($"--root-assembly={rootAssembly}");
            writer.WriteLine($"--output-mode={OutputMode}");
        }

        public override object Clone()
        {
            // Each list is then replaced by a copy, so later adds or clears on either instance
            // leave the other's lists alone. Copying the list is enough, as strings are immutable.
            var clone = (BclOptions)base.Clone();
            clone.Assemblies = new List<string>(Assemblies);
            clone.AssemblyFolders = new List<string>(AssemblyFolders);
            clone.Types = new List<string>(Types);
            clone.Methods = new List<string>(Methods);
            clone.RootAssemblies = new List<string>(RootAssemblies);
            clone.PdbSearchPaths = new List<string>(PdbSearchPaths);
            // The clone starts with no groups, so a snapshot never holds the groups closed before
            // it.
            clone.Groups = new List<BclOptions>();
            return clone;
        }

        /// <summary>Closes the current types and methods into a new group.</summary>
        public void PushGroup()
        {
            // The clone comes before the clears, and Clone copied the lists, so the snapshot keeps
            // them. For example, "--type A --method m --group --type B" leaves one group holding A
            // and m, and this instance holding B.
            Groups.Add((BclOptions)Clone());
            Types.Clear();
            Methods.Clear();
        }

        /// <summary>
        /// RemoveEmptyEntries runs before Trim, so only entries with no characters are dropped; a
        /// whitespace-only entry, as in "a; ;b", comes out as an empty string.
        /// </summary>
        private static IEnumerable<string> Split(string value) => value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());
    }
}
