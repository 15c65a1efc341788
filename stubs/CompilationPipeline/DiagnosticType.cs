// Stand-in for the compilation pipeline's kind of diagnostic (Unity.CompilationPipeline.Common.Diagnostics).
namespace Unity.CompilationPipeline.Common.Diagnostics
{
    public enum DiagnosticType
    {
        Error
    }
}
