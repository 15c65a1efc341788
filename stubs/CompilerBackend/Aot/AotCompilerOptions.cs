// Stand-in for the native compiler's ahead-of-time options: the settings that the code generator and the linker
// read, their command-line switches, and where the object and library outputs go.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burst.Backend;
using Mono.Options;
using Unity.Burst;

namespace Burst.Compiler.IL.Aot
{
    public enum DebugInfoFormat
    {
        Dwarf,
        CodeView,
    }

    public class AotCompilerOptions
    {
        public TargetPlatform Platform { get; set; }
        public TargetCpu Target { get; set; }
        public List<TargetCpu> Targets { get; private set; } = new List<TargetCpu>();
        public FloatPrecision FloatPrecision { get; set; }
        public FloatMode FloatMode { get; set; }
        public int OptimizationLevel { get; set; } = 2;
        public bool OptForSize { get; set; }
        public bool EnableDebugMode { get; set; }
        public bool IsForJit { get; set; }
        public ObjectFormat ObjectFormat { get; set; }
        public DebugInfoFormat DebugInfoFormat { get; set; }
        public string BackendName { get; set; }
        public List<DiagnosticId> DisableWarnings { get; private set; } = new List<DiagnosticId>();
        public Action<BurstLoader.DumpFlags, string> DynamicDump { get; set; }
        public Action<DiagnosticMessage> DynamicDiagnostic { get; set; }
        public BurstLoader.DumpFlags DumpFlags { get; set; }
        public string GenerateLinkXml { get; set; }
        public bool NoLink { get; set; }
        public string OutputPath { get; set; }

        public virtual void ConfigureOption(OptionSet options)
        {
            options.Add("platform=", "The target platform: " + string.Join(", ", Enum.GetNames(typeof(TargetPlatform))), s => Platform = ParseEnum<TargetPlatform>(s, "--platform"));
            options.Add("target=", "A CPU target, can be given more than once: " + string.Join(", ", Enum.GetNames(typeof(TargetCpu))), s =>
            {
                Target = ParseEnum<TargetCpu>(s, "--target");
                Targets.Add(Target);
            });
            options.Add("float-precision=", "The float precision: " + string.Join(", ", Enum.GetNames(typeof(FloatPrecision))), s => FloatPrecision = ParseEnum<FloatPrecision>(s, "--float-precision"));
            options.Add("float-mode=", "The float mode: " + string.Join(", ", Enum.GetNames(typeof(FloatMode))), s => FloatMode = ParseEnum<FloatMode>(s, "--float-mode"));
            options.Add("opt-level=", "The optimization level, 0 to 3. Default 2", s => OptimizationLevel = int.Parse(s));
            options.Add("debug", "Compiles with debug information", s => EnableDebugMode = s != null);
            options.Add("dump=", "What to dump during compilation: " + string.Join(", ", Enum.GetNames(typeof(BurstLoader.DumpFlags))), s => DumpFlags |= ParseEnum<BurstLoader.DumpFlags>(s, "--dump"));
            options.Add("backend=", "The name of the compiler backend", s => BackendName = s);
            options.Add("output=", "The output path of the object and library files, without extension", s => OutputPath = s);
            options.Add("no-link", "Writes the object file only, without linking a library", s => NoLink = s != null);
            options.Add("generate-link-xml=", "Writes the managed functions that the native code calls into this link.xml file", s => GenerateLinkXml = s);
        }

        public virtual void Configure(string[] args, OptionSet options = null)
        {
            if (options == null)
            {
                options = new OptionSet();
                ConfigureOption(options);
            }

            var unknown = options.Parse(args);
            if (unknown.Count > 0)
            {
                throw new OptionException($"Unknown option `{unknown[0]}`", unknown[0]);
            }
        }

        public virtual void DumpTo(TextWriter writer)
        {
            writer.WriteLine($"--platform={Platform}");
            writer.WriteLine($"--target={Target}");
            writer.WriteLine($"--float-precision={FloatPrecision}");
            writer.WriteLine($"--float-mode={FloatMode}");
            writer.WriteLine($"--opt-level={OptimizationLevel}");
            if (EnableDebugMode) writer.WriteLine("--debug");
            if (BackendName != null) writer.WriteLine($"--backend={BackendName}");
            if (OutputPath != null) writer.WriteLine($"--output={OutputPath}");
            if (NoLink) writer.WriteLine("--no-link");
        }

        public virtual object Clone()
        {
            var clone = (AotCompilerOptions)MemberwiseClone();
            clone.Targets = new List<TargetCpu>(Targets);
            clone.DisableWarnings = new List<DiagnosticId>(DisableWarnings);
            return clone;
        }

        public void UpdateObjectFormatFromPlatform()
        {
            ObjectFormat = Platform == TargetPlatform.Windows ? ObjectFormat.Coff : Platform == TargetPlatform.MacOS || Platform == TargetPlatform.iOS ? ObjectFormat.MachO : ObjectFormat.Elf;
        }

        public void UpdateDebugInfoFromPlatform()
        {
            DebugInfoFormat = Platform == TargetPlatform.Windows ? DebugInfoFormat.CodeView : DebugInfoFormat.Dwarf;
        }

        /// <summary>The object file path: the output path without its extension, the name suffix, the object extension.</summary>
        public string GetObjectOutputPath(string nameSuffix = null)
        {
            var output = Path.GetFullPath(OutputPath ?? "burst_generated");
            var name = Path.GetFileNameWithoutExtension(output) + nameSuffix;
            return Path.Combine(Path.GetDirectoryName(output), name + AotNativeLink.GetObjectExtension(ObjectFormat));
        }

        protected static T ParseEnum<T>(string value, string optionName) where T : struct
        {
            if (!Enum.TryParse<T>(value, true, out var result) || !Enum.IsDefined(typeof(T), result))
            {
                throw new OptionException($"Invalid value `{value}` for {optionName}. Valid values: {string.Join(", ", Enum.GetNames(typeof(T)))}", optionName);
            }
            return result;
        }
    }
}
