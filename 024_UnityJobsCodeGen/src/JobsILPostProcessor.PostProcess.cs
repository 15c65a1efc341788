/*
 * Rewrites a compiled assembly during Unity's IL post-processing. AssemblyDefinitionFor loads the
 * assembly from its in-memory image with a resolver that also knows the assembly itself.
 * PostProcess then finds each non-generic struct whose interface carries JobProducerTypeAttribute.
 * To each it adds a static __Execute that passes a raw pointer on to the producer's generic
 * Execute. Problems go into the caller's diagnostics list instead of being thrown, one per failing
 * job, so the remaining jobs are still processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Unity.CompilationPipeline.Common.ILPostProcessing;
using Unity.CompilationPipeline.Common.Diagnostics;

namespace Unity.Jobs.CodeGen
{
    partial class JobsILPostProcessor
    {
        /// <summary>
        /// Reads the compiled assembly from its in-memory binary, with its symbols when a PDB came with it, and
        /// resolves references to itself and to its references through the post-processor's own resolver.
        /// </summary>
        static AssemblyDefinition AssemblyDefinitionFor(ICompiledAssembly compiledAssembly)
        {
            // The compiled assembly's references are the resolver's search set.
            var resolver = new PostProcessorAssemblyResolver { References = compiledAssembly.References };
            var pdbData = compiledAssembly.InMemoryAssembly.PdbData;
            // An empty PdbData array means no symbols: all three symbol settings follow the same
            // length test.
            var readerParameters = new ReaderParameters
            {
                AssemblyResolver = resolver,
                ReflectionImporterProvider = new PostProcessorReflectionImporterProvider(),
                ReadSymbols = pdbData.Length > 0,
                SymbolStream = pdbData.Length > 0 ? new MemoryStream(pdbData) : null,
                SymbolReaderProvider = pdbData.Length > 0 ? new PortablePdbReaderProvider() : null
            };
            var assemblyDefinition = AssemblyDefinition.ReadAssembly(new MemoryStream(compiledAssembly.InMemoryAssembly.PeData), readerParameters);
            // Registered after reading, so references back to this assembly resolve to the same
            // definition that is being changed.
            resolver.AddAssemblyDefinitionBeingOperatedOn(assemblyDefinition);
            return assemblyDefinition;
        }

        /// <summary>
        /// Job reflection: every job struct (a value type whose interface carries [JobProducerType(typeof(Producer))])
        /// gets a compiler-generated, non-generic entry point __Execute(void* jobData) that hands the job's address to
        /// the producer's Execute&lt;T&gt;(T*), instantiated for that job. Returns whether any job got one and no
        /// error was reported.
        /// </summary>
        bool PostProcess(AssemblyDefinition assemblyDefinition, string[] defines, List<DiagnosticMessage> diagnostics, bool pdbPresent)
        {
            // Replaces any defines from an earlier call.
            Defines = new HashSet<string>(defines);
            var module = assemblyDefinition.MainModule;
            // Only non-generic value types qualify. The attribute is matched by name alone, and
            // its first constructor argument is taken as the producer type. A null resolve is
            // skipped through "?.". A struct with two marked interfaces yields two entries.
            var jobs = (from type in module.GetTypes()
                        where type.IsValueType && !type.HasGenericParameters
                        from implementation in type.Interfaces
                        let producerAttribute = implementation.InterfaceType.CheckedResolve()?.CustomAttributes
                            .FirstOrDefault(a => a.AttributeType.Name == "JobProducerTypeAttribute")
                        where producerAttribute != null
                        select (jobStructType: type, producerReference: (TypeReference)producerAttribute.ConstructorArguments[0].Value)).ToList();

            var changed = false;
            foreach (var (jobStructType, producerReference) in jobs)
            {
                try
                {
                    // First throws InvalidOperationException when there is no static Execute with
                    // one generic parameter, and Parameters[0] throws when that Execute has no
                    // parameters. The catch below turns either case into DCICE300 for this job
                    // only.
                    var execute = producerReference.CheckedResolve().Methods.First(m => m.Name == "Execute" && m.IsStatic && m.GenericParameters.Count == 1);
                    var jobParameterType = execute.Parameters[0].ParameterType;
                    // The first parameter must be T* for Execute's own T. Execute<T>(ref T) gives
                    // a ByReferenceType, and Execute<T>(void*) points at void; both fail the check
                    // and get DC3001, and no entry is added.
                    if ((jobParameterType as PointerType)?.ElementType != execute.GenericParameters[0])
                    {
                        diagnostics.Add(UserError.DC3001(jobParameterType));
                        continue;
                    }

                    var entry = new MethodDefinition("__Execute", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig, module.TypeSystem.Void);
                    entry.Parameters.Add(new ParameterDefinition("jobData", ParameterAttributes.None, new PointerType(module.TypeSystem.Void)));
                    entry.CustomAttributes.Add(new CustomAttribute(AttributeConstructorReferenceFor(typeof(CompilerGeneratedAttribute), module)));
                    var il = entry.Body.GetILProcessor();
                    // Unmanaged pointers share one stack type in IL, so the void* argument goes to
                    // Execute<Job>(Job*) with no conversion.
                    il.Emit(OpCodes.Ldarg_0);
                    // The producer may live in another module, hence the import; the method is
                    // then closed over the job struct as T.
                    il.Emit(OpCodes.Call, module.ImportReference(execute).MakeGenericInstanceMethod(jobStructType));
                    il.Emit(OpCodes.Ret);
                    jobStructType.Methods.Add(entry);
                    changed = true;
                }
                catch (Exception ex)
                {
                    diagnostics.Add(InternalCompilerError.DCICE300(producerReference, jobStructType, ex));
                }
            }
            // Counts diagnostics already in the list on entry as well, so any earlier message also
            // makes the result false.
            return changed && diagnostics.Count == 0;
        }
    }
}
