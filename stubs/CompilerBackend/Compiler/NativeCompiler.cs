// Stand-in for the native compiler of a batch of methods. It generates no machine code: it checks that each method
// has an IL body, records one line per function in the module (link name, method, IL size), reports the exports and
// the external (DllImport) functions that the methods call (imports), hashes what it compiles and times it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Burst.Backend;
using Burst.Compiler.IL.Aot;
using Burst.Compiler.IL.Hashing.CacheRuntime;
using Burst.Compiler.IL.Helpers;
using Burst.Compiler.IL.Support;
using Mono.Cecil;
using zzzUnity.Burst.CodeGen;

namespace Burst.Compiler.IL
{
    public sealed class NativeCompiler : IDisposable
    {
        readonly MethodReferenceWithLinkName[] _methods;
        readonly AotCompilerOptions _options;
        readonly string _outputObjectFile;

        public NativeCompiler(MethodReferenceWithLinkName[] methods, AotCompilerOptions options, string outputObjectFile, HashCacheAssemblyStore hashCache,
            AssemblyLoader assemblyLoader, ExtendedCompilerBackend backend, bool isAot)
        {
            _methods = methods;
            _options = options;
            _outputObjectFile = outputObjectFile;
            Backend = backend;
            TargetMachine = new TargetMachine(options.Platform, options.Target, options.ObjectFormat, 8);
        }

        public ExtendedCompilerBackend Backend { get; }
        public TargetMachine TargetMachine { get; }
        public readonly List<FunctionExport> ExportedFunctions = new List<FunctionExport>();
        public readonly HashSet<FunctionImport> ImportedFunctions = new HashSet<FunctionImport>();
        public NativeCompilerTimings Timings;

        public void DumpIL()
        {
            var builder = new StringBuilder();
            foreach (var method in _methods)
            {
                builder.AppendLine(method.MethodReference.FullName);
                foreach (var instruction in GetBody(method).Instructions)
                {
                    builder.AppendLine("    " + instruction);
                }
            }
            _options.DynamicDump?.Invoke(BurstLoader.DumpFlags.IL, builder.ToString());
        }

        /// <summary>Hashes the settings that change the code, and each method with its link name and IL.</summary>
        public NativeCompilerHash ComputeHash()
        {
            var clock = Stopwatch.StartNew();
            var builder = new Hash128Builder();
            builder.Write($"{_options.Platform}|{_options.Target}|{_options.FloatPrecision}|{_options.FloatMode}|{_options.OptimizationLevel}|{_options.OptForSize}|{_options.EnableDebugMode}");
            foreach (var method in _methods)
            {
                builder.Write(CecilInterop.EncodeMethodToString(method.MethodReference) + "--" + method.LinkName);
                foreach (var instruction in GetBody(method).Instructions)
                {
                    builder.Write(instruction.ToString());
                }
            }
            Timings.ILHash += clock.Elapsed;
            return new NativeCompilerHash(builder.Build());
        }

        public (BackendModule backendModule, BackendModule globals) Compile()
        {
            var clock = Stopwatch.StartNew();
            var module = new BackendModule(_outputObjectFile);
            foreach (var method in _methods)
            {
                var body = GetBody(method);
                module.Lines.Add($"function {method.LinkName} {CecilInterop.EncodeMethodToString(method.MethodReference)} il={body.CodeSize}");
                ExportedFunctions.Add(new FunctionExport(method.LinkName, method.MethodReference));
                foreach (var callee in body.Instructions.Select(i => i.Operand).OfType<MethodReference>())
                {
                    var definition = callee.Resolve();
                    if (definition != null && definition.IsPInvokeImpl)
                    {
                        ImportedFunctions.Add(new FunctionImport(definition.Module.Assembly.Name.Name, definition.DeclaringType.FullName, definition.Name));
                    }
                }
            }
            Timings.IL2Module += clock.Elapsed;
            return (module, null);
        }

        static Mono.Cecil.Cil.MethodBody GetBody(MethodReferenceWithLinkName method)
        {
            var definition = method.MethodReference.Resolve() ?? throw new InvalidOperationException($"Unable to resolve the method `{method.MethodReference.FullName}`");
            if (!definition.HasBody)
            {
                throw new InvalidOperationException($"The method `{definition.FullName}` has no IL body to compile");
            }
            return definition.Body;
        }

        public void Dispose()
        {
        }
    }

    public readonly struct NativeCompilerHash
    {
        public NativeCompilerHash(Hash128 hash)
        {
            Hash = hash;
        }

        public Hash128 Hash { get; }
    }

    public struct NativeCompilerTimings
    {
        public TimeSpan ILCreateModule;
        public TimeSpan ILTransform;
        public TimeSpan ILAnalyzer;
        public TimeSpan ILHash;
        public TimeSpan IL2Module;
        public TimeSpan TargetModule;
        public TimeSpan StaticModule;
        public TimeSpan OptimizeModule;
        public TimeSpan CleanupModule;
        public TimeSpan PrintBackend;
        public TimeSpan PrintModule;
        public TimeSpan VerifyModule;
        public TimeSpan AsmDump;
        public TimeSpan ILDump;
        public TimeSpan Initialize;
    }

    public sealed class FunctionExport
    {
        public FunctionExport(string linkName, MethodReference method)
        {
            LinkName = linkName;
            Method = method;
        }

        public string LinkName { get; }
        public MethodReference Method { get; set; }
    }

    /// <summary>A managed function that native code calls, and that must therefore be kept by the managed linker.</summary>
    public sealed class FunctionImport : IEquatable<FunctionImport>
    {
        public FunctionImport(string assemblyName, string fullTypePath, string methodName)
        {
            AssemblyName = assemblyName;
            FullTypePath = fullTypePath;
            MethodName = methodName;
        }

        public string AssemblyName { get; }
        public string FullTypePath { get; }
        public string MethodName { get; }

        public bool Equals(FunctionImport other) => other != null && AssemblyName == other.AssemblyName && FullTypePath == other.FullTypePath && MethodName == other.MethodName;
        public override bool Equals(object obj) => Equals(obj as FunctionImport);
        public override int GetHashCode() => (AssemblyName + "|" + FullTypePath + "|" + MethodName).GetHashCode();
    }
}
