/*
 * Wraps a method reference in a GenericInstanceMethod and appends the type arguments in order, so
 * method.MakeGenericInstanceMethod(a, b) yields method<a, b>.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace Unity.Jobs.CodeGen
{
    static class MethodReferenceExtensions
    {
        public static MethodReference MakeGenericInstanceMethod(this MethodReference method, params TypeReference[] types)
        {
            var result = new GenericInstanceMethod(method);
            foreach (var type in types)
                result.GenericArguments.Add(type);
            return result;
        }
    }
}
