// Stand-in for the compiler's pairing of a method to compile with the symbol name it is exported under.
using Mono.Cecil;

namespace Burst.Compiler.IL.Support
{
    public sealed class MethodReferenceWithLinkName
    {
        public MethodReferenceWithLinkName(MethodReference methodReference, string linkName, TypeReference typeReference = null)
        {
            MethodReference = methodReference;
            LinkName = linkName;
            TypeReference = typeReference;
        }

        public MethodReference MethodReference { get; }
        public string LinkName { get; }

        /// <summary>The job type whose producer's method this is, when the method comes from a job.</summary>
        public TypeReference TypeReference { get; }

        public override string ToString() => $"{MethodReference} ({LinkName})";
    }
}
