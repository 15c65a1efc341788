// Stand-in for the compiler's diagnostics model: ids, descriptors, messages and the abort exception.
using System;

namespace Burst.Compiler.IL
{
    public enum DiagnosticId
    {
        ERR_AssemblyNotFound = 1001,
    }

    public enum LogMessageType
    {
        Info,
        Warning,
        Error,
    }

    public sealed class DiagnosticDescriptor
    {
        public DiagnosticDescriptor(DiagnosticId id, LogMessageType type)
        {
            Id = id;
            Type = type;
        }

        public DiagnosticId Id { get; }
        public LogMessageType Type { get; }
    }

    public sealed class DiagnosticMessage
    {
        public DiagnosticMessage(DiagnosticDescriptor descriptor, string message)
        {
            Descriptor = descriptor;
            Message = message;
        }

        public DiagnosticDescriptor Descriptor { get; }
        public string Message { get; }

        public override string ToString() => $"{Descriptor.Type} BC{(int)Descriptor.Id}: {Message}";
    }

    /// <summary>Thrown after the compiler has reported its errors, to stop the compilation.</summary>
    public class CompilerAbortException : Exception
    {
        public CompilerAbortException(string message) : base(message)
        {
        }
    }

    public static class BurstLoader
    {
        [Flags]
        public enum DumpFlags
        {
            None = 0,
            IL = 1,
            Backend = 2,
            Asm = 4,
        }
    }
}
