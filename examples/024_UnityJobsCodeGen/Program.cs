// Does the compilation pipeline's part for the Jobs post-processor: finds the post-processors in its assembly,
// hands them a compiled .dll (with its .pdb when there is one) and its references, writes what comes back and
// prints the diagnostics and the job entry points written.
// usage: mono 024_UnityJobsCodeGen.Example.exe <input.dll> <output.dll> [reference.dll ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Unity.CompilationPipeline.Common.Diagnostics;
using Unity.CompilationPipeline.Common.ILPostProcessing;

static class Program
{
    static int Main(string[] args)
    {
        var pdbPath = Path.ChangeExtension(args[0], ".pdb");
        var compiledAssembly = new CompiledAssembly(Path.GetFileNameWithoutExtension(args[0]), args.Skip(2).ToArray(), new string[0],
            new InMemoryAssembly(File.ReadAllBytes(args[0]), File.Exists(pdbPath) ? File.ReadAllBytes(pdbPath) : new byte[0]));
        foreach (var type in Assembly.Load("024_UnityJobsCodeGen").GetTypes().Where(t => t.IsSubclassOf(typeof(ILPostProcessor))))
        {
            var postProcessor = ((ILPostProcessor)Activator.CreateInstance(type, true)).GetInstance();
            Console.WriteLine($"{type.Name}: WillProcess = {postProcessor.WillProcess(compiledAssembly)}");
            var result = postProcessor.Process(compiledAssembly);
            foreach (var diagnostic in result?.Diagnostics ?? Enumerable.Empty<DiagnosticMessage>())
                Console.WriteLine($"{diagnostic.DiagnosticType}: {diagnostic.MessageData}");
            if (result?.InMemoryAssembly == null)
            {
                Console.WriteLine("no assembly written");
                continue;
            }
            File.WriteAllBytes(args[1], result.InMemoryAssembly.PeData);
            File.WriteAllBytes(Path.ChangeExtension(args[1], ".pdb"), result.InMemoryAssembly.PdbData);
            Console.WriteLine($"wrote {args[1]} ({result.InMemoryAssembly.PeData.Length} bytes) and its .pdb");
            foreach (var entry in ModuleDefinition.ReadModule(args[1]).GetTypes().SelectMany(t => t.Methods).Where(m => m.Name == "__Execute"))
                Console.WriteLine($"  {entry.FullName} calls {entry.Body.Instructions.Single(i => i.OpCode == OpCodes.Call).Operand}");
        }
        return 0;
    }
}
