/*
 * Rewrites assemblies that reference Unity.Burst.dll during Unity's IL post-processing. Process
 * gets a Cecil definition from AssemblyDefinitionFor, runs PostProcess with the compiled defines
 * while collecting diagnostics, then writes the changed IL and a portable PDB back into memory.
 * The nested resolver serves the assembly being rewritten and its references by simple name. The
 * importer classes plug a reflection importer into Cecil modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Mono.Cecil;
using System.Runtime.CompilerServices;
using Unity.CompilationPipeline.Common.ILPostProcessing;
using Unity.CompilationPipeline.Common.Diagnostics;
using Mono.Cecil.Rocks;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using SR = System.Reflection;

using MethodBody = Mono.Cecil.Cil.MethodBody;

namespace Unity.Jobs.CodeGen
{
    partial class JobsILPostProcessor : ILPostProcessor
    {
        /// <summary>
        /// Imports the attribute type's public parameterless constructor into the module, so only
        /// attribute types that have one fit.
        /// </summary>
        public static MethodReference AttributeConstructorReferenceFor(Type attributeType, ModuleDefinition module)
        {
            return module.ImportReference(attributeType.GetConstructor(new Type[] { }));
        }

        public HashSet<string> Defines { get; private set; }
        public override ILPostProcessResult Process(ICompiledAssembly compiledAssembly)
        {
            if (!WillProcess(compiledAssembly))
                return null;

            // Any PDB bytes in the input mean debug symbols exist; this flag is handed to
            // PostProcess.
            var pdbPresent = compiledAssembly.InMemoryAssembly.PdbData.Length > 0;

            var assemblyDefinition = AssemblyDefinitionFor(compiledAssembly);
            if (assemblyDefinition == null)
            {
                return null;
            }

            var diagnostics = new List<DiagnosticMessage>();
            // On failure the result carries no assembly, only the diagnostics gathered so far.
            if (!PostProcess(assemblyDefinition, compiledAssembly.Defines, diagnostics, pdbPresent))
            {
                return new ILPostProcessResult(null, diagnostics);
            }

            var inMemoryAssembly = compiledAssembly.InMemoryAssembly;
            var pe = new MemoryStream();
            byte[] peData;
            var pdb = new MemoryStream();
            byte[] pdbData;

            // Symbols are written to their own portable PDB stream, so the rewritten IL ships with
            // matching debug data.
            var writeParams = new WriterParameters
            {
                SymbolWriterProvider = new PortablePdbWriterProvider(),
                WriteSymbols = true,
                SymbolStream = pdb
            };

            assemblyDefinition.Write(pe, writeParams);
            peData = pe.ToArray();
            pdbData = pdb.ToArray();

            var inMemoryAssemblyData = new InMemoryAssembly(peData, pdbData);

            return new ILPostProcessResult(inMemoryAssemblyData, diagnostics);
        }

        public override ILPostProcessor GetInstance()
        {
            return this;
        }

        public override bool WillProcess(ICompiledAssembly compiledAssembly)
        {
            // Only assemblies whose name lacks "Deterministic" (case-sensitive) and that list a
            // reference whose file name is exactly Unity.Burst.dll are processed.
            return !compiledAssembly.Name.Contains("Deterministic") &&
                   compiledAssembly.References.Any(f => Path.GetFileName(f) == "Unity.Burst.dll");
        }

        /// <summary>
        /// Resolves the assembly being rewritten and the compiled assembly's references (read once
        /// each from their paths), matched by simple name; every other reference resolves to null.
        /// </summary>
        private class PostProcessorAssemblyResolver : IAssemblyResolver
        {
            /// <summary>
            /// Set by AddAssemblyDefinitionBeingOperatedOn and checked before the cache, so lookups
            /// of the assembly being rewritten return this in-memory definition rather than a copy
            /// read from disk.
            /// </summary>
            AssemblyDefinition _selfAssembly;
            /// <summary>
            /// Reference paths, which must be assigned before a lookup reaches this list.
            /// </summary>
            public string[] References;
            /// <summary>
            /// Cache keyed by simple name. It also stores null for unmatched names, so a failed
            /// lookup is not repeated.
            /// </summary>
            readonly Dictionary<string, AssemblyDefinition> _references = new Dictionary<string, AssemblyDefinition>();

            public void Dispose()
            {
            }

            public AssemblyDefinition Resolve(AssemblyNameReference name)
            {
                return Resolve(name, new ReaderParameters(ReadingMode.Deferred));
            }

            public AssemblyDefinition Resolve(AssemblyNameReference name, ReaderParameters parameters)
            {
                if (_selfAssembly != null && name.Name == _selfAssembly.Name.Name)
                    return _selfAssembly;
                if (!_references.TryGetValue(name.Name, out var assembly))
                {
                    // Matches by file name without extension, e.g. /lib/Unity.Burst.dll for the
                    // name Unity.Burst; the first match wins.
                    var path = References.FirstOrDefault(r => Path.GetFileNameWithoutExtension(r) == name.Name);
                    // Lets the loaded assembly resolve its own references through this resolver
                    // and its cache.
                    parameters.AssemblyResolver = this;
                    _references[name.Name] = assembly = path == null ? null : AssemblyDefinition.ReadAssembly(new MemoryStream(File.ReadAllBytes(path)), parameters);
                }
                return assembly;
            }

            public void AddAssemblyDefinitionBeingOperatedOn(AssemblyDefinition assemblyDefinition)
            {
                _selfAssembly = assemblyDefinition;
            }
        }
    }

    class PostProcessorReflectionImporterProvider : IReflectionImporterProvider
    {
        public IReflectionImporter GetReflectionImporter(ModuleDefinition module)
        {
            return new PostProcessorReflectionImporter(module);
        }
    }

    class PostProcessorReflectionImporter : DefaultReflectionImporter
    {
        public PostProcessorReflectionImporter(ModuleDefinition module) : base(module)
        {
        }

        /// <summary>
        /// Adds no behaviour of its own; every assembly name goes to the default importer.
        /// </summary>
        public override AssemblyNameReference ImportReference(SR.AssemblyName reference)
        {
            return base.ImportReference(reference);
        }
    }
}
