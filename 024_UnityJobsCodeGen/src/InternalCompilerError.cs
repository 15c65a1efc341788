/*
 * Builds the DCICE300 internal-error diagnostic through UserError.MakeError, embedding both type
 * references and the exception's message and stack trace in its text.
 */
using System;
using Mono.Cecil;
using Unity.CompilationPipeline.Common.Diagnostics;

namespace Unity.Jobs.CodeGen
{
    static class InternalCompilerError
    {

        public static DiagnosticMessage DCICE300(TypeReference producerReference, TypeReference jobStructType, Exception ex)
            => UserError.MakeError("DCICE300", $"Unexpected Error during Job reflection producerReference={producerReference} jobStructType={jobStructType} Exception={ex.Message}:\n{ex.StackTrace}");


    }
}
