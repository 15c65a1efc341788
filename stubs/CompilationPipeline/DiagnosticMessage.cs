// Stand-in for the compilation pipeline's diagnostic message (Unity.CompilationPipeline.Common.Diagnostics).
namespace Unity.CompilationPipeline.Common.Diagnostics
{
    public class DiagnosticMessage
    {
        public DiagnosticType DiagnosticType { get; set; }
        public string MessageData { get; set; }
    }
}
