// Stand-in for the IL pre-processor's generic type resolver: replaces the generic parameters of a type (and of a
// method) by the arguments of the given generic instances.
using System.Collections.Generic;
using Mono.Cecil;

namespace Unity.IL2CPP.ILPreProcessor
{
    /// <summary>
    /// Substitution is structural: each wrapper (by-ref, pointer, array, pinned, modifier, generic
    /// instance) is rebuilt around its resolved element. A generic parameter is replaced by the
    /// type or method argument at its position, or kept when there is none. Method and field
    /// references get a new declaring type, which is the resolver's own instance when the member's
    /// declaring type resolves to the same definition.
    /// </summary>
    public sealed class TypeResolver
    {
        readonly TypeReference _type;
        readonly IList<TypeReference> _typeArguments;
        readonly IList<TypeReference> _methodArguments;

        TypeResolver(TypeReference type, MethodReference method)
        {
            _type = type;
            _typeArguments = (type as GenericInstanceType)?.GenericArguments;
            _methodArguments = (method as GenericInstanceMethod)?.GenericArguments;
        }

        public static TypeResolver For(TypeReference type, MethodReference method = null) => new TypeResolver(type, method);

        public TypeReference Resolve(TypeReference type)
        {
            switch (type)
            {
                case null:
                    return null;
                case GenericParameter parameter:
                    var arguments = parameter.Type == GenericParameterType.Type ? _typeArguments : _methodArguments;
                    return arguments != null && parameter.Position < arguments.Count ? arguments[parameter.Position] : parameter;
                case ByReferenceType byRef:
                    return new ByReferenceType(Resolve(byRef.ElementType));
                case PointerType pointer:
                    return new PointerType(Resolve(pointer.ElementType));
                case ArrayType array:
                    return new ArrayType(Resolve(array.ElementType), array.Rank);
                case PinnedType pinned:
                    return new PinnedType(Resolve(pinned.ElementType));
                case RequiredModifierType required:
                    return new RequiredModifierType(required.ModifierType, Resolve(required.ElementType));
                case OptionalModifierType optional:
                    return new OptionalModifierType(optional.ModifierType, Resolve(optional.ElementType));
                case GenericInstanceType instance:
                    var resolved = new GenericInstanceType(instance.ElementType);
                    foreach (var argument in instance.GenericArguments)
                    {
                        resolved.GenericArguments.Add(Resolve(argument));
                    }
                    return resolved;
            }
            return type;
        }

        public MethodReference Resolve(MethodReference method)
        {
            var resolved = new MethodReference(method.Name, Resolve(method.ReturnType), ResolveDeclaringType(method.DeclaringType))
            {
                HasThis = method.HasThis,
                ExplicitThis = method.ExplicitThis,
                CallingConvention = method.CallingConvention,
            };
            foreach (var parameter in method.Parameters)
            {
                resolved.Parameters.Add(new ParameterDefinition(parameter.Name, parameter.Attributes, Resolve(parameter.ParameterType)));
            }
            return resolved;
        }

        public FieldReference Resolve(FieldReference field)
        {
            return new FieldReference(field.Name, field.FieldType, ResolveDeclaringType(field.DeclaringType));
        }

        // A member of the generic definition behind the resolver's own instance belongs to that instance.
        TypeReference ResolveDeclaringType(TypeReference declaringType)
        {
            if (_type != null && _type.IsGenericInstance && declaringType.Resolve() == _type.Resolve())
            {
                return _type;
            }
            return Resolve(declaringType);
        }
    }
}
