/*
 * Runs the jobs IL post-processor, loaded by reflection from its own assembly, over a prebuilt
 * jobs assembly and its portable PDB, then reads the output back with Mono.Cecil. The Compiled
 * helper wraps those bytes under a chosen assembly name and reference list. Tests therefore vary
 * only the name, the reference path and, optionally, the engine assembly the processor resolves
 * against. The checks cover which assemblies are taken, the generated __Execute entry point, and
 * the DC3001 error raised when the engine's producer signature is altered.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Unity.CompilationPipeline.Common.Diagnostics;
using Unity.CompilationPipeline.Common.ILPostProcessing;
using Xunit;

public class JobsILPostProcessorTests
{
    /// <summary>
    /// Type.GetType with throwOnError true makes class setup fail if the type is absent;
    /// CreateInstance with nonPublic true also reaches a non-public constructor.
    /// </summary>
    static readonly ILPostProcessor PostProcessor = (ILPostProcessor)Activator.CreateInstance(
        Type.GetType("Unity.Jobs.CodeGen.JobsILPostProcessor, 024_UnityJobsCodeGen", true), true);

    static readonly string JobsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "024_UnityJobsCodeGen.Jobs.dll");
    static readonly string EnginePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnityEngine.dll");

    /// <summary>
    /// Each call reads the jobs dll and its .pdb from disk again; the references are the given one
    /// followed by the engine path, EnginePath when none is passed.
    /// </summary>
    static ICompiledAssembly Compiled(string name, string reference, string enginePath = null)
        => new CompiledAssembly(name, new[] { reference, enginePath ?? EnginePath }, new string[0],
            new InMemoryAssembly(File.ReadAllBytes(JobsPath), File.ReadAllBytes(Path.ChangeExtension(JobsPath, ".pdb"))));

    /// <summary>
    /// An assembly is taken only when it is named Jobs and references Burst: the Deterministic name
    /// is refused even with Burst, and Mathematics alone is not enough.
    /// </summary>
    [Theory]
    [InlineData("Jobs", "Packages/Unity.Burst.dll", true)]
    [InlineData("Jobs", "Packages/Unity.Mathematics.dll", false)]
    [InlineData("Jobs.Deterministic", "Packages/Unity.Burst.dll", false)]
    public void TakesOnlyAssembliesReferencingBurst(string name, string reference, bool taken)
    {
        var compiled = Compiled(name, reference);
        // WillProcess and Process must agree: for a refused assembly Process returns null.
        Assert.Equal(taken, PostProcessor.WillProcess(compiled));
        Assert.Equal(taken, PostProcessor.Process(compiled) != null);
    }

    [Fact]
    public void GivesEveryJobAnEntryPointIntoItsProducerFromTheEngineAssembly()
    {
        var result = PostProcessor.Process(Compiled("Jobs", "Unity.Burst.dll"));

        Assert.Empty(result.Diagnostics);
        var module = ModuleDefinition.ReadModule(new MemoryStream(result.InMemoryAssembly.PeData),
            new ReaderParameters { ReadSymbols = true, SymbolStream = new MemoryStream(result.InMemoryAssembly.PdbData), SymbolReaderProvider = new PortablePdbReaderProvider() });
        var entry = module.GetType("Jobs.SumJob").Methods.Single(m => m.Name == "__Execute");
        Assert.Equal("System.Void*", entry.Parameters.Single().ParameterType.FullName);
        Assert.Contains(entry.CustomAttributes, a => a.AttributeType.Name == "CompilerGeneratedAttribute");
        // Single throws unless the body has exactly one call; the cast requires that call to
        // target a generic method instance, here instantiated with the job type.
        var call = (GenericInstanceMethod)entry.Body.Instructions.Single(i => i.OpCode == OpCodes.Call).Operand;
        Assert.Equal("Unity.Jobs.JobProducer::Execute", call.DeclaringType.FullName + "::" + call.Name);
        Assert.Equal("Jobs.SumJob", call.GenericArguments.Single().FullName);
    }

    [Fact]
    public void ProducerNotTakingThePointerToTheJobIsAUserError()
    {
        var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(EnginePath)));
        var parameter = module.GetType("Unity.Jobs.JobProducer").Methods.Single(m => m.Name == "Execute").Parameters[0];
        // Swaps the producer's pointer parameter for a by-reference one to the same element type;
        // the cast assumes the parameter starts out as a pointer.
        parameter.ParameterType = new ByReferenceType(((PointerType)parameter.ParameterType).ElementType);
        // A new random temp folder lets the altered module keep the file name UnityEngine.dll
        // without overwriting the real one.
        var enginePath = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "UnityEngine.dll");
        module.Write(enginePath);

        var result = PostProcessor.Process(Compiled("Jobs", "Unity.Burst.dll", enginePath));

        // On this error no assembly comes back; there is exactly one diagnostic, and it is an
        // error.
        Assert.Null(result.InMemoryAssembly);
        var error = Assert.Single(result.Diagnostics);
        Assert.Equal(DiagnosticType.Error, error.DiagnosticType);
        Assert.StartsWith("DotsJobsCodeGen - DC3001: ", error.MessageData);
    }
}
