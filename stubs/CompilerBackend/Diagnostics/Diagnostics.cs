// Stand-in for the compiler's diagnostics helpers: guard asserts, the diagnostic bag and message formats.
using System;
using System.Collections.Generic;

namespace Burst.Compiler.IL.Diagnostics
{
    /// <summary>
    /// Assert throws on any false condition, whatever Enabled holds; only ERR_AssemblyNotFound has
    /// a message format, and other ids print their name before the argument.
    /// </summary>
    public static class Guard
    {
        public static bool EnableOnReleaseBuild { get; set; }

        public static bool Enabled { get; private set; }

        public static void Initialize()
        {
            Enabled = EnableOnReleaseBuild;
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                throw new AssertionException("Assertion failed");
            }
        }
    }

    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message)
        {
        }
    }

    public sealed class DiagnosticBag
    {
        public readonly List<DiagnosticMessage> Messages = new List<DiagnosticMessage>();
    }

    public static class DiagnosticFacts
    {
        public static string GetMessageFormat(DiagnosticId id)
        {
            switch (id)
            {
                case DiagnosticId.ERR_AssemblyNotFound:
                    return "Unable to resolve the assembly `{0}`";
                default:
                    return id + " {0}";
            }
        }
    }

    public class CompilerExceptionAssemblyResolution : Exception
    {
        public CompilerExceptionAssemblyResolution(string assemblyName) : base(string.Format(DiagnosticFacts.GetMessageFormat(DiagnosticId.ERR_AssemblyNotFound), assemblyName))
        {
            MessageArgs = new object[] { assemblyName };
        }

        public DiagnosticId DiagnosticId => DiagnosticId.ERR_AssemblyNotFound;

        public object[] MessageArgs { get; }
    }
}
