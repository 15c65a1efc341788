// Stand-in for the native compiler's ahead-of-time driver and linker. No machine code is produced: the object file
// holds the compiled functions of every module, one line each, and the library holds their export table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burst.Backend;
using Burst.Compiler.IL.Support;

namespace Burst.Compiler.IL.Aot
{
    public sealed class AotCompiler
    {
        public AotCompiler(StandardCompilerBackend backend, AotCompilerOptions options)
        {
            Backend = new ChainCompilerBackend(backend);
            IntermediateOutputFolder = Path.Combine(Path.GetTempPath(), "burst-aot-" + Guid.NewGuid().ToString("N"));
        }

        public ExtendedCompilerBackend Backend { get; }

        public string IntermediateOutputFolder { get; }

        public void ValidateExternalToolChain(AotCompilerOptions options)
        {
            AotNativeLink.ValidateToolChain(options.Platform);
        }

        public string DetermineLLVMBackend(AotCompilerOptions options) => AotNativeLink.DetermineLLVMBackend(options);

        public List<AotLinkOutput> Link(List<AotModuleGroup> groups, string nameSuffix, AotCompilerOptions options, TextWriter output, TextWriter error)
        {
            var objectPath = options.GetObjectOutputPath(nameSuffix);
            Directory.CreateDirectory(Path.GetDirectoryName(objectPath));
            var exports = new List<string>();
            using (var writer = new StreamWriter(objectPath))
            {
                writer.WriteLine($"; object {options.Platform} {options.ObjectFormat}{(options.EnableDebugMode ? " debug=" + options.DebugInfoFormat : "")}");
                foreach (var group in groups)
                {
                    writer.WriteLine($"; target {group.TargetCpu}");
                    foreach (var module in group.AotModules.OrderBy(m => int.TryParse(m.Id, out var id) ? id : 0))
                    {
                        foreach (var line in File.ReadAllLines(module.ObjectFile))
                        {
                            writer.WriteLine(line);
                        }
                        exports.AddRange(module.Methods.Select(m => m.LinkName));
                    }
                }
            }

            var outputs = new List<AotLinkOutput> { new AotLinkOutput(AotLinkOutputType.ObjectFile, objectPath, AotLinkOutputPathType.File) };
            if (!options.NoLink)
            {
                AotNativeLink.ValidateToolChain(options.Platform);
                var libraryPath = Path.ChangeExtension(objectPath, AotNativeLink.GetLibraryExtension(options.Platform));
                File.WriteAllLines(libraryPath, new[] { "; library of " + Path.GetFileName(objectPath) }.Concat(exports.Distinct().Select(e => "export " + e)));
                outputs.Add(new AotLinkOutput(AotLinkOutputType.DynamicLibrary, libraryPath, AotLinkOutputPathType.File));
            }
            return outputs;
        }

        public void Cleanup(AotCompilerOptions options)
        {
            if (Directory.Exists(IntermediateOutputFolder))
            {
                Directory.Delete(IntermediateOutputFolder, true);
            }
        }
    }

    public static class AotNativeLink
    {
        /// <summary>The stand-in links for the desktop platforms only; any other platform has no tool chain here.</summary>
        public static void ValidateToolChain(Burst.Backend.TargetPlatform platform)
        {
            if (platform != Burst.Backend.TargetPlatform.Windows && platform != Burst.Backend.TargetPlatform.Linux && platform != Burst.Backend.TargetPlatform.MacOS)
            {
                throw new AotLinkerException($"No external tool chain found for the platform `{platform}`");
            }
        }

        /// <summary>Returns the backend that the platform requires, or null when any backend will do.</summary>
        public static string DetermineLLVMBackend(AotCompilerOptions options)
        {
            ValidateToolChain(options.Platform);
            return null;
        }

        public static string GetObjectExtension(ObjectFormat format) => format == ObjectFormat.Coff ? ".obj" : ".o";

        public static string GetLibraryExtension(Burst.Backend.TargetPlatform platform) =>
            platform == Burst.Backend.TargetPlatform.Windows ? ".dll" : platform == Burst.Backend.TargetPlatform.MacOS ? ".dylib" : ".so";
    }

    public class AotLinkerException : Exception
    {
        public AotLinkerException(string message) : base(message)
        {
        }
    }

    public enum AotLinkOutputType
    {
        ObjectFile,
        DynamicLibrary,
    }

    public enum AotLinkOutputPathType
    {
        File,
        Folder,
    }

    public sealed class AotLinkOutput
    {
        public AotLinkOutput(AotLinkOutputType outputType, string path, AotLinkOutputPathType pathType)
        {
            OutputType = outputType;
            Path = path;
            PathType = pathType;
        }

        public AotLinkOutputType OutputType { get; }
        public string Path { get; }
        public AotLinkOutputPathType PathType { get; }
        public string FileExtension => System.IO.Path.GetExtension(Path);

        public void CopyTo(string destination)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(destination)));
            if (PathType == AotLinkOutputPathType.File)
            {
                File.Copy(Path, destination, true);
                return;
            }
            foreach (var file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
            {
                var target = System.IO.Path.Combine(destination, file.Substring(Path.Length).TrimStart('/', '\\'));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }

    public sealed class AotModuleGroup
    {
        public AotModuleGroup(TargetCpu targetCpu)
        {
            TargetCpu = targetCpu;
        }

        public TargetCpu TargetCpu { get; }
        public readonly List<AotModule> AotModules = new List<AotModule>();
    }

    public sealed class AotModule
    {
        readonly BackendModule _module;
        readonly AotCompilerOptions _options;
        bool _isMultiCpu;

        public AotModule(ExtendedCompilerBackend backend, TargetMachine targetMachine, BackendModule module, AotCompilerOptions options)
        {
            _module = module;
            _options = options;
        }

        public readonly List<MethodReferenceWithLinkName> Methods = new List<MethodReferenceWithLinkName>();
        public string Id { get; set; }
        public AotModuleGroup Group { get; set; }
        public BackendModule GlobalsModule { get; set; }
        public string ObjectFile { get; private set; }

        /// <summary>With several CPU targets in one library, each function is reached through a per-CPU pointer.</summary>
        public void TransformSingleToMulti(bool isMultiCpu)
        {
            _isMultiCpu = isMultiCpu;
        }

        public void WriteModuleToDisk(string folder)
        {
            Directory.CreateDirectory(folder);
            ObjectFile = GetOutputObjectFileName(folder, Id, _options);
            var prefix = _isMultiCpu ? _options.Target + "." : "";
            File.WriteAllLines(ObjectFile, _module.Lines.Select(l => prefix + l));
        }

        public static string GetOutputObjectFileName(string folder, string id, AotCompilerOptions options)
        {
            return Path.Combine(folder, id + AotNativeLink.GetObjectExtension(options.ObjectFormat));
        }
    }
}
