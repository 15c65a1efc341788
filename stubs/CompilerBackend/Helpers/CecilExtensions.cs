// Stand-in for the compiler's Cecil helper extensions that the command line calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Cecil;

namespace Burst.Compiler.IL.Helpers
{
    /// <summary>
    /// Cecil type helpers, plus small string, sequence and path utilities. StrictResolve turns a
    /// failed resolve into an exception. IsValueType treats every type specification other than a
    /// generic instance as a reference type. Chunked yields full lists of the given size, then a
    /// shorter last one.
    /// </summary>
    public static class CecilExtensions
    {
        /// <summary>Resolves the definition, throwing when it cannot be found.</summary>
        public static TypeDefinition StrictResolve(this TypeReference type)
        {
            return type.Resolve() ?? throw new InvalidOperationException($"Unable to resolve the type `{type.FullName}` from `{type.Scope}`");
        }

        public static string GetAssemblyQualifiedName(this TypeReference type)
        {
            var scope = type.Scope is ModuleDefinition module ? module.Assembly.Name.Name : (type.Scope as AssemblyNameReference)?.Name ?? type.Scope?.Name;
            return type.FullName + ", " + scope;
        }

        public static bool IsValueType(this TypeReference type)
        {
            if (type is TypeSpecification && !(type is GenericInstanceType)) return false;
            var definition = type.Resolve();
            return definition != null ? definition.IsValueType : type.IsValueType;
        }

        public static TypeDefinition GetTypeByName(string assemblyName, string typeName, List<AssemblyDefinition> assemblies)
        {
            var assembly = assemblies.FirstOrDefault(a => a.Name.Name == assemblyName);
            return assembly?.MainModule.GetType(typeName);
        }

        /// <summary>The full name with every character that cannot stand in an identifier turned into '_'.</summary>
        public static string SanitizeTypeName(this TypeReference type)
        {
            return Regex.Replace(type.FullName, "[^A-Za-z0-9_]", "_");
        }
    }

    public static class StringExtensions
    {
        public static bool StartsWithFast(this string text, string prefix)
        {
            return text.StartsWith(prefix, StringComparison.Ordinal);
        }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<IEnumerable<T>> Chunked<T>(this IEnumerable<T> items, int size)
        {
            var chunk = new List<T>(size);
            foreach (var item in items)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk;
                    chunk = new List<T>(size);
                }
            }
            if (chunk.Count > 0) yield return chunk;
        }
    }

    public static class DirectoryUtil
    {
        public static string GetFileNameWithoutDllExeIfPresent(string path)
        {
            var extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            return extension == ".dll" || extension == ".exe" ? System.IO.Path.GetFileNameWithoutExtension(path) : System.IO.Path.GetFileName(path);
        }
    }
}
