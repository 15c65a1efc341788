// Stand-in for the compilation pipeline's post-processor base class (Unity.CompilationPipeline.Common), which
// is not in the repo: the host asks WillProcess, then hands each compiled assembly to Process.
namespace Unity.CompilationPipeline.Common.ILPostProcessing
{
    public abstract class ILPostProcessor
    {
        public abstract ILPostProcessor GetInstance();
        public abstract bool WillProcess(ICompiledAssembly compiledAssembly);
        public abstract ILPostProcessResult Process(ICompiledAssembly compiledAssembly);
    }
}
