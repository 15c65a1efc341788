// Stand-in for the compiler's IL front end, for the one call the command line makes: the native layout of a type
// (size and alignment of its instance fields, laid out in order, as a sequential struct).
using System;
using System.Linq;
using Burst.Backend;
using Burst.Compiler.IL.Diagnostics;
using Burst.Compiler.IL.Syntax;
using Mono.Cecil;
using Unity.IL2CPP.ILPreProcessor;

namespace Burst.Compiler.IL
{
    public sealed class ILCompiler
    {
        readonly TargetMachine _machine;

        public ILCompiler(ExtendedCompilerBackend backend, TargetMachine machine, DiagnosticBag diagnostics)
        {
            _machine = machine;
        }

        public CompiledType CompileType(TypeReference type, TypeUsage usage)
        {
            var (size, alignment) = Layout(type);
            return new CompiledType(type, size, alignment);
        }

        (ulong size, ulong alignment) Layout(TypeReference type)
        {
            var pointer = (ulong)_machine.PointerSize;
            switch (type.MetadataType)
            {
                case MetadataType.Boolean:
                case MetadataType.SByte:
                case MetadataType.Byte:
                    return (1, 1);
                case MetadataType.Char:
                case MetadataType.Int16:
                case MetadataType.UInt16:
                    return (2, 2);
                case MetadataType.Int32:
                case MetadataType.UInt32:
                case MetadataType.Single:
                    return (4, 4);
                case MetadataType.Int64:
                case MetadataType.UInt64:
                case MetadataType.Double:
                    return (8, 8);
            }

            var definition = type.Resolve();
            if (type.IsPointer || type.IsByReference || definition == null || !definition.IsValueType || type.MetadataType == MetadataType.IntPtr || type.MetadataType == MetadataType.UIntPtr)
            {
                return (pointer, pointer);
            }

            var resolver = TypeResolver.For(type);
            if (definition.IsEnum)
            {
                return Layout(definition.Fields.First(f => !f.IsStatic).FieldType);
            }

            // Fields are placed in declaration order here, and FieldOffset and Pack are ignored.
            // The .NET runtime honors both, so a struct that uses them gets a different layout in
            // this stub.
            ulong offset = 0, alignment = 1;
            foreach (var field in definition.Fields.Where(f => !f.IsStatic))
            {
                var (fieldSize, fieldAlignment) = Layout(resolver.Resolve(field.FieldType));
                offset = Align(offset, fieldAlignment) + fieldSize;
                alignment = Math.Max(alignment, fieldAlignment);
            }
            var size = Math.Max(Align(offset, alignment), 1);
            return (Math.Max(size, (ulong)Math.Max(definition.ClassSize, 0)), alignment);
        }

        static ulong Align(ulong value, ulong alignment) => (value + alignment - 1) / alignment * alignment;
    }

    public sealed class CompiledType
    {
        public CompiledType(TypeReference type, ulong size, ulong alignment)
        {
            Type = type;
            Size = size;
            Alignment = alignment;
        }

        public TypeReference Type { get; }
        public ulong Size { get; }
        public ulong Alignment { get; }
    }
}
