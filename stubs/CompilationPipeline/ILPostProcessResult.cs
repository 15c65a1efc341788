// Stand-in for the compilation pipeline's result of a post-processor (Unity.CompilationPipeline.Common): the
// rewritten assembly, or null when there is none, and the messages to report.
using System.Collections.Generic;
using Unity.CompilationPipeline.Common.Diagnostics;

namespace Unity.CompilationPipeline.Common.ILPostProcessing
{
    public class ILPostProcessResult
    {
        public ILPostProcessResult(InMemoryAssembly inMemoryAssembly, List<DiagnosticMessage> diagnostics)
        {
            InMemoryAssembly = inMemoryAssembly;
            Diagnostics = diagnostics;
        }

        public InMemoryAssembly InMemoryAssembly { get; }
        public List<DiagnosticMessage> Diagnostics { get; }
    }
}
