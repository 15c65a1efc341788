// Stand-in for the compilation pipeline's view of an assembly it has just compiled (Unity.CompilationPipeline.Common).
namespace Unity.CompilationPipeline.Common.ILPostProcessing
{
    public interface ICompiledAssembly
    {
        string Name { get; }
        string[] References { get; }
        string[] Defines { get; }
        InMemoryAssembly InMemoryAssembly { get; }
    }
}
