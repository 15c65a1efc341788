// Stand-in for the compilation pipeline's own record of a compiled assembly that it hands to post-processors.
namespace Unity.CompilationPipeline.Common.ILPostProcessing
{
    public class CompiledAssembly : ICompiledAssembly
    {
        public CompiledAssembly(string name, string[] references, string[] defines, InMemoryAssembly inMemoryAssembly)
        {
            Name = name;
            References = references;
            Defines = defines;
            InMemoryAssembly = inMemoryAssembly;
        }

        public string Name { get; }
        public string[] References { get; }
        public string[] Defines { get; }
        public InMemoryAssembly InMemoryAssembly { get; }
    }
}
