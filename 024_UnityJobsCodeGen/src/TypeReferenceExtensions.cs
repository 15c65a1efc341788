/*
 * CheckedResolve returns the type definition that Cecil's Resolve finds for a reference.
 */
using Mono.Cecil;

namespace Unity.Jobs.CodeGen
{
    internal static class TypeReferenceExtensions
    {

        public static TypeDefinition CheckedResolve(this TypeReference typeReference)
        {
            return typeReference.Resolve();
        }
    }
}
