/*
 * Builds error diagnostics for the jobs code generator; DC3001 reports a job type that is not a
 * pointer by its name.
 */
using Unity.CompilationPipeline.Common.Diagnostics;
using Mono.Cecil;

namespace Unity.Jobs.CodeGen
{
    static class UserError
    {

        public static DiagnosticMessage DC3001(TypeReference type) => UserError.MakeError("DC3001", $"Only pointer to the job type is supported. Found {type.Name} instead.");

        public static DiagnosticMessage MakeError(string errorCode, string messageData)
        {
            // Prefixes the text with the tool name and code, e.g. ("DC3001", "x") gives
            // "DotsJobsCodeGen - DC3001: x".
            return new DiagnosticMessage { DiagnosticType = DiagnosticType.Error, MessageData = $"DotsJobsCodeGen - {errorCode}: {messageData}" };
        }
    }
}
