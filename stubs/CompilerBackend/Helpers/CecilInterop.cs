// Stand-in for the compiler's text encoding of Cecil method references, as used by the `--method=` option and the
// method listing. Grammar: type := "[asm]" name ["<" type,... ">"] {"*" | "&" | "[]"}, or "!name" for an open generic
// parameter; method := type "::" name "(" type,... ")". Reserved characters inside names are written as %XX.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Cecil;

namespace Burst.Compiler.IL.Helpers
{
    /// <summary>
    /// Encoding and decoding work as a pair. Encoding walks a Cecil reference recursively and drops
    /// modifiers and pinning. Decoding is a recursive-descent parser that advances one shared
    /// position and throws FormatException on a mismatched token or an empty name. Decoded types
    /// become descriptors whose ToString rebuilds the encoded text, so a decoded method can be
    /// compared string for string with an encoded one.
    /// </summary>
    public static class CecilInterop
    {
        const string Reserved = "%<>,()*&[]:!;";

        public static string EncodeMethodToString(MethodReference method)
        {
            return EncodeType(method.DeclaringType) + "::" + Escape(method.Name) + "(" + string.Join(",", method.Parameters.Select(p => EncodeType(p.ParameterType))) + ")";
        }

        public static string EncodeType(TypeReference type)
        {
            switch (type)
            {
                case ByReferenceType byRef:
                    return EncodeType(byRef.ElementType) + "&";
                case PointerType pointer:
                    return EncodeType(pointer.ElementType) + "*";
                case ArrayType array:
                    return EncodeType(array.ElementType) + "[]";
                case IModifierType modifier:
                    return EncodeType(modifier.ElementType);
                case PinnedType pinned:
                    return EncodeType(pinned.ElementType);
                case GenericParameter genericParameter:
                    return "!" + Escape(genericParameter.Name);
                case GenericInstanceType instance:
                    return EncodeType(instance.ElementType) + "<" + string.Join(",", instance.GenericArguments.Select(EncodeType)) + ">";
            }

            var definition = type.Resolve();
            var assemblyName = definition?.Module.Assembly.Name.Name ?? (type.Scope as AssemblyNameReference)?.Name ?? type.Scope?.Name;
            return "[" + Escape(assemblyName) + "]" + Escape(type.FullName);
        }

        public static MethodDescriptor DecodeMethodFromString(string text)
        {
            var position = 0;
            var declaringType = ParseType(text, ref position);
            Expect(text, ref position, "::");
            var name = ParseName(text, ref position);
            Expect(text, ref position, "(");
            var parameters = new List<TypeDescriptor>();
            while (position < text.Length && text[position] != ')')
            {
                parameters.Add(ParseType(text, ref position));
                if (position < text.Length && text[position] == ',') position++;
            }
            Expect(text, ref position, ")");
            if (position != text.Length)
            {
                throw new FormatException($"Unexpected text after the method in `{text}`");
            }
            return new MethodDescriptor(declaringType, name, parameters);
        }

        static TypeDescriptor ParseType(string text, ref int position)
        {
            TypeDescriptor type;
            if (position < text.Length && text[position] == '!')
            {
                position++;
                type = new TypeDescriptor(null, ParseName(text, ref position));
            }
            else
            {
                Expect(text, ref position, "[");
                var assembly = ParseName(text, ref position);
                Expect(text, ref position, "]");
                type = new TypeDescriptor(assembly, ParseName(text, ref position));
                if (position < text.Length && text[position] == '<')
                {
                    position++;
                    while (text[position] != '>')
                    {
                        type.GenericArguments.Add(ParseType(text, ref position));
                        if (text[position] == ',') position++;
                    }
                    position++;
                }
            }

            while (position < text.Length)
            {
                if (text[position] == '*' || text[position] == '&')
                {
                    type.Suffixes.Add(text[position].ToString());
                    position++;
                }
                else if (string.CompareOrdinal(text, position, "[]", 0, 2) == 0)
                {
                    type.Suffixes.Add("[]");
                    position += 2;
                }
                else break;
            }
            return type;
        }

        static string ParseName(string text, ref int position)
        {
            var start = position;
            while (position < text.Length && (Reserved.IndexOf(text[position]) < 0 || text[position] == '%'))
            {
                position++;
            }
            if (position == start)
            {
                throw new FormatException($"A name is expected at {start} in `{text}`");
            }
            return Uri.UnescapeDataString(text.Substring(start, position - start));
        }

        static void Expect(string text, ref int position, string token)
        {
            if (string.CompareOrdinal(text, position, token, 0, token.Length) != 0)
            {
                throw new FormatException($"`{token}` is expected at {position} in `{text}`");
            }
            position += token.Length;
        }

        internal static string Escape(string name)
        {
            var builder = new StringBuilder(name.Length);
            foreach (var c in name)
            {
                if (Reserved.IndexOf(c) >= 0) builder.Append('%').Append(((int)c).ToString("X2"));
                else builder.Append(c);
            }
            return builder.ToString();
        }
    }

    public sealed class TypeDescriptor
    {
        public TypeDescriptor(string assembly, string fullName)
        {
            Assembly = assembly;
            FullName = fullName;
        }

        /// <summary>Null for an open generic parameter.</summary>
        public string Assembly { get; }
        public string FullName { get; }
        public readonly List<TypeDescriptor> GenericArguments = new List<TypeDescriptor>();
        public readonly List<string> Suffixes = new List<string>();

        /// <summary>The encoded form, the same that <see cref="CecilInterop.EncodeType"/> gives for the type.</summary>
        public override string ToString()
        {
            var head = Assembly == null ? "!" + CecilInterop.Escape(FullName) : "[" + CecilInterop.Escape(Assembly) + "]" + CecilInterop.Escape(FullName);
            if (GenericArguments.Count > 0) head += "<" + string.Join(",", GenericArguments) + ">";
            return head + string.Concat(Suffixes);
        }
    }

    public sealed class MethodDescriptor
    {
        public MethodDescriptor(TypeDescriptor declaringType, string name, List<TypeDescriptor> parameters)
        {
            DeclaringType = declaringType;
            Name = name;
            Parameters = parameters;
        }

        public TypeDescriptor DeclaringType { get; }
        public string Name { get; }
        public List<TypeDescriptor> Parameters { get; }
    }
}
