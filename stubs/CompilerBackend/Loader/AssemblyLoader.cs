// Stand-in for the compiler's assembly loader: a Cecil resolver over search directories that keeps one definition
// per assembly name and resolves encoded methods (see CecilInterop) to references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burst.Compiler.IL.DebugInfo;
using Burst.Compiler.IL.Helpers;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using Unity.IL2CPP.ILPreProcessor;

namespace zzzUnity.Burst.CodeGen
{
    /// <summary>
    /// Every assembly that is read is cached by simple name under a lock, whether it comes from a
    /// file or comes by name through the base resolver; LoadFromFile replaces an entry of the same
    /// name. Dependencies resolve through this cache as well, because the reader parameters name
    /// this loader as the resolver. Resolving a descriptor first rebuilds the declaring type. It
    /// then finds the method whose encoded parameters, after the type's generic arguments are
    /// substituted, match the descriptor's text. For a generic instance, it returns a new reference
    /// on that instance rather than the definition.
    /// </summary>
    public class AssemblyLoader : DefaultAssemblyResolver
    {
        readonly PortablePdbCache _pdbCache;
        readonly Dictionary<string, AssemblyDefinition> _loaded = new Dictionary<string, AssemblyDefinition>();

        public AssemblyLoader(PortablePdbCache pdbCache)
        {
            _pdbCache = pdbCache;
        }

        public bool LoadDebugSymbols { get; set; }

        public new void AddSearchDirectory(string directory)
        {
            if (!GetSearchDirectories().Contains(directory))
            {
                base.AddSearchDirectory(directory);
            }
        }

        public AssemblyDefinition LoadFromFile(string path)
        {
            lock (_loaded)
            {
                var assembly = AssemblyDefinition.ReadAssembly(path, CreateReaderParameters());
                _loaded[assembly.Name.Name] = assembly;
                return assembly;
            }
        }

        public override AssemblyDefinition Resolve(AssemblyNameReference name)
        {
            lock (_loaded)
            {
                if (!_loaded.TryGetValue(name.Name, out var assembly))
                {
                    assembly = base.Resolve(name, CreateReaderParameters());
                    _loaded[name.Name] = assembly;
                }
                return assembly;
            }
        }

        public MethodReference Resolve(MethodDescriptor method)
        {
            var declaringType = Resolve(method.DeclaringType);
            var definition = declaringType.Resolve();
            var resolver = TypeResolver.For(declaringType);
            var encodedParameters = method.Parameters.Select(p => p.ToString()).ToList();
            var found = definition.Methods.FirstOrDefault(m => m.Name == method.Name && m.Parameters.Count == encodedParameters.Count &&
                m.Parameters.Select(p => CecilInterop.EncodeType(resolver.Resolve(p.ParameterType))).SequenceEqual(encodedParameters));
            if (found == null)
            {
                throw new InvalidOperationException($"The method `{method.Name}` with parameters ({string.Join(", ", encodedParameters)}) was not found in `{definition.FullName}`");
            }
            if (declaringType is TypeDefinition)
            {
                return found;
            }

            var reference = new MethodReference(found.Name, found.ReturnType, declaringType)
            {
                HasThis = found.HasThis,
                ExplicitThis = found.ExplicitThis,
                CallingConvention = found.CallingConvention,
            };
            foreach (var parameter in found.Parameters)
            {
                reference.Parameters.Add(new ParameterDefinition(parameter.Name, parameter.Attributes, parameter.ParameterType));
            }
            return reference;
        }

        TypeReference Resolve(TypeDescriptor type)
        {
            if (type.Assembly == null)
            {
                throw new NotSupportedException($"The open generic parameter `{type.FullName}` cannot be resolved");
            }
            var assembly = Resolve(new AssemblyNameReference(type.Assembly, null));
            TypeReference result = assembly.MainModule.GetType(type.FullName) ?? throw new InvalidOperationException($"The type `{type.FullName}` was not found in `{assembly.FullName}`");
            if (type.GenericArguments.Count > 0)
            {
                result = result.MakeGenericInstanceType(type.GenericArguments.Select(Resolve).ToArray());
            }
            foreach (var suffix in type.Suffixes)
            {
                result = suffix == "*" ? result.MakePointerType() : suffix == "&" ? result.MakeByReferenceType() : result.MakeArrayType();
            }
            return result;
        }

        ReaderParameters CreateReaderParameters()
        {
            return new ReaderParameters
            {
                AssemblyResolver = this,
                ReadSymbols = LoadDebugSymbols,
                SymbolReaderProvider = LoadDebugSymbols ? new DefaultSymbolReaderProvider(false) : null,
            };
        }
    }
}
