// Stand-in for the compiler's generic context and type usage kinds.
using Mono.Cecil;
using Unity.IL2CPP.ILPreProcessor;

namespace Burst.Compiler.IL.Syntax
{
    public sealed class GenericContext
    {
        readonly TypeResolver _resolver;

        GenericContext(TypeResolver resolver)
        {
            _resolver = resolver;
        }

        public static GenericContext From(TypeReference type) => new GenericContext(TypeResolver.For(type));

        public TypeReference Resolve(TypeReference type) => _resolver.Resolve(type);
    }

    public enum TypeUsage
    {
        Declaration,
        EmbeddedDeclaration,
    }
}
