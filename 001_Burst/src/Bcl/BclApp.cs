/*
 * Turns a set of managed assemblies into native libraries ahead of time, and can then rewrite
 * those assemblies so that they call the native code. The constructor loads the assemblies and
 * search folders named in the options. GetMethodsToCompile then picks the methods, either from
 * explicit method and type lists or by scanning root assemblies for BurstCompileAttribute static
 * methods and job structs, and splits every method group once per target CPU. CompileAndLink sends
 * each library request to a LibraryThread, which cuts it into batches for its CompilerThreads and
 * links the modules that come back. ProducePatchedAssemblies reads the same loaded-assembly list
 * to write P/Invoke stubs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Burst.Backend;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Aot;
using Burst.Compiler.IL.DebugInfo;
using Burst.Compiler.IL.Diagnostics;
using Burst.Compiler.IL.Hashing.CacheRuntime;
using Burst.Compiler.IL.Helpers;
using Burst.Compiler.IL.Support;
using Burst.Compiler.IL.Syntax;
using Mono.Options;
using Mono.Cecil;
using Smash;
using StringExtensions = Burst.Compiler.IL.Helpers.StringExtensions;

namespace Burst.Bcl
{
    using Mono.Cecil.Cil;
    using Mono.Cecil.Rocks;
    using Mono.Collections.Generic;
    using Unity.Burst;
    using Unity.IL2CPP.ILPreProcessor;

    /// <summary>
    /// One instance serves a whole run. The root assembly loader, the backend, the AOT compiler and
    /// the PDB cache built in the constructor are shared by method discovery, by every worker
    /// thread and by assembly patching.
    /// </summary>
    public class BclApp
    {
        /// <summary>
        /// Root loader. Each CompilerThread copies its search directories into a loader of its own,
        /// but exported methods are resolved back through this one under a lock.
        /// </summary>
        private readonly zzzUnity.Burst.CodeGen.AssemblyLoader _assemblyLoader;
        /// <summary>
        /// Stays null unless a cache directory is configured, and in that case null is what every
        /// NativeCompiler receives.
        /// </summary>
        private readonly HashCacheAssemblyStore _hashCacheAssemblyStore;
        /// <summary>
        /// Filled by the constructor or, in root-assembly mode, rebuilt by FindExecuteMethods.
        /// ProducePatchedAssemblies searches it for the core runtime assembly and copies its other
        /// modules.
        /// </summary>
        private readonly List<AssemblyDefinition> _loadedAssemblies;
        private readonly StandardCompilerBackend _backend;
        private readonly AotCompiler _aotCompiler;
        private readonly PortablePdbCache _pdbCache;

        /// <summary>
        /// The order matters here: search folders are registered before any assembly is loaded, so
        /// that references can be found, and the object format is aligned only after loading.
        /// </summary>
        public BclApp(BclOptions options)
        {
            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            Options = options;
            // The backend is looked up by name as a shared singleton and must exist before the
            // AotCompiler that wraps it is built.
            _backend = StandardCompilerBackend.GetSingleton(options.BackendName);
            _aotCompiler = new AotCompiler(_backend, options);
            _pdbCache = new PortablePdbCache(options.PdbSearchPaths);
            _assemblyLoader = new zzzUnity.Burst.CodeGen.AssemblyLoader(_pdbCache);
            _loadedAssemblies = new List<AssemblyDefinition>();

            // If we need to export our compiled assemblies, enable debug symbols as well.
            if (Options.PatchedAssembliesOutputFolder != null)
            {
                // This has to be set before the assemblies are loaded below, since symbols are
                // read at load time. ProducePatchedAssemblies later reuses the flag as
                // WriteSymbols.
                _assemblyLoader.LoadDebugSymbols = true;
            }

            // Add search directories
            foreach (var assemblyFolder in Options.AssemblyFolders)
            {
                // Relative folders resolve against the current directory. With a current directory
                // of /work, "lib" becomes /work/lib, while an already rooted folder is returned
                // unchanged by Path.Combine.
                var fullPath = Path.GetFullPath(SafePathCombine(Environment.CurrentDirectory, assemblyFolder));
                _assemblyLoader.AddSearchDirectory(fullPath);
            }

            // Load Assemblies
            foreach (var assembly in Options.Assemblies)
            {
                // LoadAssembly also registers each assembly's own folder as a search directory, so
                // its sibling files resolve without being listed.
                LoadAssembly(assembly, _loadedAssemblies);
            }

            // Make sure that options are aligned
            Options.UpdateObjectFormatFromPlatform();

            // The cache store is read-only here. Its writer callback always returns null, so
            // nothing from this side is written back into the hash cache.
            if (Options.CacheDirectory != null)
            {
                // Fetch the `Hashes` Subfolder in the CacheDirectory.
                var hashesSubFolder = Path.Combine(Options.CacheDirectory, "Hashes");

                // Create a loader with the cache folder but disable JIT, as in our use-case we want an error any time we hit a method that's not present.
                var cacheLoader = new HashCacheLoader(hashesSubFolder, false);

                // Create a writer with no written to disk, as only Burst can write to the hash cache.
                _hashCacheAssemblyStore = new HashCacheAssemblyStore(cacheLoader, _ => null);
            }
        }

        /// <summary>
        /// Resolves the path against the current directory, adds the parent folder to the loader's
        /// search list, loads the file and appends it to destination. "bin/Game.dll" run from /work
        /// becomes /work/bin/Game.dll, with /work/bin searched.
        /// </summary>
        private AssemblyDefinition LoadAssembly(string assembly, List<AssemblyDefinition> destination)
        {
            var fullPath = Path.GetFullPath(SafePathCombine(Environment.CurrentDirectory, assembly));
            var parentFull = Path.GetDirectoryName(fullPath);
            _assemblyLoader.AddSearchDirectory(parentFull);
            var asmDef = _assemblyLoader.LoadFromFile(fullPath);
            destination.Add(asmDef);
            return asmDef;
        }

        /// <summary>
        /// Walks assembly references depth first across all modules. visited is keyed by simple
        /// assembly name, so each name is resolved at most once and the first definition found
        /// wins. The starting assembly itself is not put into visited; only what it references is.
        /// </summary>
        private void LoadAllAssemblyReferences(AssemblyDefinition asmDef, Dictionary<string, AssemblyDefinition> visited)
        {
            foreach (var module in asmDef.Modules)
            {
                if (!module.HasAssemblyReferences)
                    continue;

                foreach (var assemblyReference in module.AssemblyReferences)
                {
                    // Windows Runtime references are skipped and are never resolved through the
                    // loader.
                    if (assemblyReference.IsWindowsRuntime)
                        continue;

                    if (visited.TryGetValue(assemblyReference.Name, out var assemblyDefinition))
                    {
                        assemblyReference.Version = assemblyDefinition.Name.Version;
                        continue;
                    }

                    try
                    {
                        var loadedAssemblyReferenceDefinition = _assemblyLoader.Resolve(assemblyReference);
                        // The entry is recorded before the recursion, so reference cycles stop
                        // instead of looping.
                        visited.Add(assemblyReference.Name, loadedAssemblyReferenceDefinition);
                        LoadAllAssemblyReferences(loadedAssemblyReferenceDefinition, visited);
                    }
                    catch (AssemblyResolutionException e)
                    {
                        // An unresolvable reference only prints a warning. Its own references are
                        // not walked, and the scan moves on to the next reference.
                        Console.WriteLine("Warning: " + e.Message);
                    }
                }
            }
        }

        public BclOptions Options { get; }

        /// <summary>
        /// before dynamic dispatch
        /// </summary>
        private List<LibraryCompilationRequest> GetMethodsToCompileBeforeDynamicDispatch()
        {
            // -------------------------
            // manual configuration
            // -------------------------
            if (Options.RootAssemblies.Count > 0)
            {
                // check that there is no other option
                if (Options.Groups.Count > 0 || Options.Assemblies.Count > 0 || Options.Methods.Count > 0 || Options.Types.Count > 0)
                {
                    // Root-assembly mode is exclusive: any explicit group, assembly, method or
                    // type option alongside it aborts discovery.
                    throw new BclAppException("Specifying both assembly roots and explicit methods/types at the same time is not allowed.");
                }

                // Scans the root assemblies for compilable static methods and job Execute methods.
                // Each returned request already holds its methods grouped by effective options.
                var libraryCompilationRequestBuilders = FindExecuteMethods(Options.RootAssemblies, Options.IncludeRootAssemblyReferences);

                // Debug: dump the methods.
                try
                {
                    // The dump runs only when the UNITY_BURST_DEBUG variable exists, whatever its
                    // value. Any exception inside the dump is caught and ignored, so logging
                    // cannot stop discovery.
                    bool debugOutput = false;
                    debugOutput = debugOutput
                        || Environment.GetEnvironmentVariable("UNITY_BURST_DEBUG") != null;

                    if (debugOutput)
                    {
                        // The log goes to Logs/burst_bcl.log under the current directory. The
                        // folder is created on demand and the file is overwritten on each run.
                        var logsFolder = System.IO.Path.Combine(Environment.CurrentDirectory, "Logs");
                        var logPath = System.IO.Path.Combine(logsFolder, "burst_bcl.log");
                        if (!System.IO.Directory.Exists(logsFolder))
                        {
                            System.IO.Directory.CreateDirectory(logsFolder);
                        }
                        var builder = new System.IO.StringWriter();
                        Options.DumpTo(builder);

                        builder.WriteLine();
                        builder.WriteLine("Resolved methods:");

                        // Each line is the encoded fully resolved method, then "--", then its link
                        // name, which is the same form that DecodeMethod splits apart. The lines
                        // are sorted so that runs can be compared.
                        var methods = libraryCompilationRequestBuilders
                            .SelectMany(l => l.MethodGroups.SelectMany(g => g.Methods))
                            .Select(m => CecilInterop.EncodeMethodToString(FullyResolve(m.MethodReference)) + "--" + m.LinkName)
                            .OrderBy(x => x);
                        foreach (var method in methods)
                        {
                            builder.WriteLine(method);
                        }
                        System.IO.File.WriteAllText(logPath, builder.ToString());
                    }
                }
                catch(Exception ex)
                {
                    // Continue
                }

                return libraryCompilationRequestBuilders;
            }

            // -------------------------
            // compile all
            // -------------------------
            var libraryRequest = new LibraryCompilationRequest();

            // Default group? or flattened?
            List<BclOptions> groups = (Options.Groups.Count <= 0) 
                ? new List<BclOptions> { Options }
                : new List<BclOptions>(Options.Groups);
            
            // Without explicit groups, the top-level options act as the only group. Every group
            // becomes one MethodGroup, all inside a single request with no name suffix.
            foreach (var options in groups)
            {
                // For each group, explicit methods come first, then the public static methods of
                // the listed types.
                var methodReferences = FindMethods(options);

                var group = new MethodGroup(options);
                group.AddMethods(methodReferences);
                libraryRequest.MethodGroups.Add(group);
            }

            return new List<LibraryCompilationRequest> { libraryRequest };
        }

        /// <summary>
        /// Expands every method group into one group per target CPU, keeping each request's name
        /// suffix. A group with targets A and B yields two groups that hold the same methods,
        /// differing only in Options.Target.
        /// </summary>
        public List<LibraryCompilationRequest> GetMethodsToCompile()
        {
            var libraryCompilationRequests = GetMethodsToCompileBeforeDynamicDispatch();

            var newLibraryCompilationRequestFull = new List<LibraryCompilationRequest>();
            foreach (var req in libraryCompilationRequests)
            {
                var newLibraryCompilationRequest = new LibraryCompilationRequest(req.NameSuffix);
                newLibraryCompilationRequestFull.Add(newLibraryCompilationRequest);
                foreach (var methodGroup in req.MethodGroups)
                {
                    // GetTargetCpus is an iterator, so its desktop-platform check throws only
                    // here, when enumeration starts, and not when it is called.
                    foreach (TargetCpu cpu in GetTargetCpus(methodGroup.Options))
                    {
                        // Cloning keeps the Target assignment from leaking into the source group's
                        // options, which every per-CPU copy starts from.
                        BclOptions options = (BclOptions)methodGroup.Options.Clone();
                        options.Target = cpu;
                        MethodGroup newMethodgroup = new MethodGroup(options);
                        foreach (var method in methodGroup.Methods)
                        {
                            
                            bool shouldCompile = true;
                            // Only methods of types under the tests namespace prefix are checked
                            // for TestCpuAttribute. All other methods are always kept.
                            if (method.MethodReference.DeclaringType.FullName.StartsWithFast("Burst.Compiler.IL.Tests."))
                            {
                                // Only Check if the assembly tested is part of the tests
                                var body = method.MethodReference.Resolve();
                                bool hasTestCpu = false;
                                bool testCpuCompatible = false;
                                // A method that carries TestCpuAttribute is kept only if at least
                                // one TargetCpu field value is compatible with this cpu. If the
                                // attribute has no TargetCpu field, hasTestCpu is true with
                                // nothing compatible, so the method is dropped.
                                foreach (var attr in body.CustomAttributes.Where(a => a.AttributeType.FullName == "Burst.Compiler.IL.Tests.TestCpuAttribute"))
                                {
                                    hasTestCpu = true;
                                    foreach (var x in attr.Fields)
                                    {
                                        if (x.Name == "TargetCpu")
                                        {
                                            CustomAttributeArgument arg = x.Argument;
                                            TargetCpu value = (TargetCpu)arg.Value;
                                            if (value.IsCompatibleWithCompilationTarget(cpu))
                                            {
                                                testCpuCompatible = true;
                                                // The break leaves only the field loop. Later
                                                // attributes are still scanned, but they can only
                                                // set the flag to true, never clear it.
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (hasTestCpu && !testCpuCompatible)
                                {
                                    shouldCompile = false;
                                }
                            }
                            if (shouldCompile)
                            {
                                newMethodgroup.AddMethod(method);
                            }
                        }

                        // A per-CPU group is added even when filtering left it empty.
                        newLibraryCompilationRequest.MethodGroups.Add(newMethodgroup);
                    }
                }
            }

            return newLibraryCompilationRequestFull;
        }

        /// <summary>
        /// Windows, macOS and Linux need explicit CPU targets: an empty list or one containing Auto
        /// throws. Other platforms pass the list through as it is, and an empty list there produces
        /// no groups.
        /// </summary>
        private static IEnumerable<TargetCpu> GetTargetCpus(BclOptions options)
        {
            var platform = options.Platform;
            switch (platform)
            {
                case TargetPlatform.Windows:
                case TargetPlatform.MacOS:
                case TargetPlatform.Linux:
                    if (options.Targets.Count == 0 || options.Targets.Contains(TargetCpu.Auto))
                    {
                        throw new InvalidOperationException("The CPU option --target=auto is not supported for Windows/macOS/Linux platforms");
                    }
                    break;
            }
            foreach(var target in options.Targets)
            {
                yield return target;
            }
        }

        /// <summary>
        /// Decodes explicit methods first, then adds the public static methods of each listed type.
        /// A type name that no loaded assembly defines throws, and a type with no public static
        /// methods only prints a warning.
        /// </summary>
        private List<MethodReferenceWithLinkName> FindMethods(BclOptions options)
        {
            var methodReferences = new List<MethodReferenceWithLinkName>();

            foreach (var method in options.Methods)
            {
                methodReferences.Add(DecodeMethod(method));
            }

            foreach (var typeName in options.Types)
            {
                bool typeFound = false;
                bool methodFound = false;
                foreach (var asm in _loadedAssemblies)
                {
                    // Cecil writes nested type names with '/', so "Outer+Inner" is looked up as
                    // "Outer/Inner".
                    var typeDefinition = asm.MainModule.GetType(typeName.Replace('+', '/'));
                    if (typeDefinition != null)
                    {
                        typeFound = true;
                        foreach (var methodDef in typeDefinition.GetMethods().Where(m => m.IsStatic && m.IsPublic))
                        {
                            // Link names come from the top-level MethodPrefix plus HashMethod of
                            // the signature, so the same method always gets the same link name.
                            methodReferences.Add(new MethodReferenceWithLinkName(methodDef, Options.MethodPrefix + HashMethod(methodDef)));
                            methodFound = true;
                        }
                        // Only the first loaded assembly that defines the type is used, even if
                        // later ones define it too.
                        break;
                    }
                }

                if (!typeFound)
                {
                    throw new BclAppException($"The type `{typeName}` was not found in assemblies `{String.Join(", ", _loadedAssemblies.Select(x => "(" + x.FullName + ")"))}`");
                }

                if (!methodFound)
                {
                    Console.WriteLine($"Warning, The type `{typeName}` does not contain any static methods that can be compiled");
                }
            }

            return methodReferences;
        }


        /// <summary>
        /// Reads float mode, float precision, debug and optimization settings from a
        /// BurstCompileAttribute. Each is left null when not given, so callers can tell "unset"
        /// apart from a default value. A null attribute or one of another type yields all nulls.
        /// </summary>
        private static (FloatMode? floatMode, FloatPrecision? floatPrecision, bool? debug, OptimizeFor? optimizeFor) GetOptionsFromAttributeHelper(CustomAttribute attr)
        {
            FloatMode? floatMode = null;
            FloatPrecision? floatPrecision = null;
            bool? debug = null;
            OptimizeFor? optFor = null;

            if (attr != null && attr.AttributeType.FullName == "Unity.Burst.BurstCompileAttribute")
            {
                if (attr.HasConstructorArguments)
                {
                    // When constructor arguments exist, index 0 is read as precision and index 1
                    // as mode, each stored as a boxed int and cast to its enum.
                    floatPrecision = (FloatPrecision) ((int) attr.ConstructorArguments[0].Value);
                    floatMode = (FloatMode) ((int) attr.ConstructorArguments[1].Value);
                }

                // Named properties are read after the constructor arguments, so a named FloatMode
                // or FloatPrecision overrides the constructor value. Names not listed, such as
                // Options, fall through untouched.
                foreach (var prop in attr.Properties)
                {
                    switch (prop.Name)
                    {
                        case "FloatMode":
                            floatMode = (FloatMode) ((int) prop.Argument.Value);
                            break;

                        case "FloatPrecision":
                            floatPrecision = (FloatPrecision) ((int) prop.Argument.Value);
                            break;

                        case "Debug":
                            debug = (bool) prop.Argument.Value;
                            break;
                        case "OptimizeFor":
                            optFor = (OptimizeFor) ((int) prop.Argument.Value);
                            break;
                    }
                }
            }

            return (floatMode, floatPrecision, debug, optFor);
        }

        // The order in which we process options are
        // - method attribute
        // - assembly attribute
        // - property attribute (only for AOT)
        private BclOptions GetOptionsFromAttribute(CustomAttribute methodAttr, CustomAttribute assemblyLevelAttr)
        {
            // Builds a method's effective options in this order: clone the top-level options,
            // apply the method attribute's Options strings, then apply float mode, precision,
            // debug and optimization settings. For each of those, the method's value wins, then
            // the assembly's, and if neither is set the cloned value stays.
            BclOptions options = (BclOptions) Options.Clone();

            // Only the method-level attribute's Options string array goes to Configure. The
            // assembly attribute supplies nothing here.
            if (methodAttr.AttributeType.FullName == "Unity.Burst.BurstCompileAttribute")
            {
                foreach (var prop in methodAttr.Properties)
                {
                    var name = prop.Name;
                    if (name == "Options")
                    {
                        // Each element of the attribute's string array is unboxed into a string
                        // before being passed to Configure.
                        options.Configure(((CustomAttributeArgument[]) prop.Argument.Value).Select(a => (string) a.Value).ToArray());
                    }
                }
            }

            var (floatModeFromMethod, floatPrecisionFromMethod, debugFromMethod, optFrommethod) =
                GetOptionsFromAttributeHelper(methodAttr);

            var (floatModeFromAssembly, floatPrecisionFromAssembly, debugFromAssembly, optFromAssembly) =
                GetOptionsFromAttributeHelper(assemblyLevelAttr);

            // Values from the method take precedence over values from the assembly.

            // Apply float mode
            floatModeFromMethod = floatModeFromMethod ?? floatModeFromAssembly;
            // If the method leaves FloatMode unset and the assembly sets it, the assembly value is
            // applied. If both leave it unset, the cloned value is kept.
            if (floatModeFromMethod != null)
            {
                options.FloatMode = floatModeFromMethod.Value;
            }

            // Apply float precision
            floatPrecisionFromMethod = floatPrecisionFromMethod ?? floatPrecisionFromAssembly;
            if (floatPrecisionFromMethod != null)
            {
                options.FloatPrecision = floatPrecisionFromMethod.Value;
            }

            // Apply debug
            debugFromMethod = debugFromMethod ?? debugFromAssembly;
            if (debugFromMethod != null)
            {
                options.EnableDebugMode = debugFromMethod.Value;
            }

            // Optimization
            optFrommethod = optFrommethod ?? optFromAssembly;
            if (optFrommethod != null)
            {
                // Default and Balanced map to level 2, Performance to 3, Size to 3 with
                // OptForSize, and FastCompilation to 1. OptForSize is only ever set here, never
                // cleared, so a clone that already has it keeps it.
                switch (optFrommethod.Value)
                {
                    case OptimizeFor.Default:
                    case OptimizeFor.Balanced:
                        options.OptimizationLevel = 2;
                        break;
                    case OptimizeFor.Performance:
                        options.OptimizationLevel = 3;
                        break;
                    case OptimizeFor.Size:
                        options.OptForSize = true;
                        options.OptimizationLevel = 3;
                        break;
                    case OptimizeFor.FastCompilation:
                        options.OptimizationLevel = 1;
                        break;
                }
            }

            return options;
        }
        
        /// <summary>
        /// Puts a method into a library builder, grouped by effective options. The options are
        /// printed to text, and that text is the group key, so methods with identical settings
        /// share one MethodGroup and any difference in the dump starts a new group.
        /// </summary>
        private void AddMethodToGroup(List<LibraryCompilationRequestBuilder> libraryCompilationRequests, MethodReferenceWithLinkName method, CustomAttribute attr)
        {
            // Get options from attribute (could be modified in the future)
            var options = GetOptionsFromAttribute(attr, GetBurstCompileAttribute(method.MethodReference.Module.Assembly.CustomAttributes));

            // Print options to create a unique string
            using (var outputWriter = new StringWriter())
            {
                options.DumpTo(outputWriter);

                var optionsStr = outputWriter.ToString();

                LibraryCompilationRequestBuilder libraryRequest;
                switch (Options.OutputMode)
                {
                    // Single-library mode keeps exactly one builder and reuses it for every
                    // method.
                    case BclOutputMode.SingleLibrary:
                        if (libraryCompilationRequests.Count == 0)
                        {
                            libraryRequest = new LibraryCompilationRequestBuilder();
                            libraryCompilationRequests.Add(libraryRequest);
                        }
                        else
                        {
                            libraryRequest = libraryCompilationRequests[0];
                        }

                        break;

                    case BclOutputMode.LibraryPerJob:
                        // If the method is already compiled, then skip
                        if (libraryCompilationRequests.Any(x => x.MethodGroups.First().Value.Methods.Any(y => y.LinkName == method.LinkName)))
                        {
                            return;
                        }

                        // The suffix is an underscore plus the link name, so link name "abc" gives
                        // a library suffix of "_abc".
                        libraryRequest = new LibraryCompilationRequestBuilder("_" + method.LinkName);
                        libraryCompilationRequests.Add(libraryRequest);
                        break;

                    default:
                        throw new InvalidOperationException();
                }

                if (!libraryRequest.MethodGroups.TryGetValue(optionsStr, out var group))
                {
                    group = new MethodGroup(options);
                    libraryRequest.MethodGroups.Add(optionsStr, group);
                }

                // AddMethod ignores a link name that is already in the group.
                group.AddMethod(method);
            }
        }

        /// <summary>
        /// Discovery for root-assembly mode has four steps: load the roots and everything they
        /// reference, gather every type definition plus the closed generic instances the metadata
        /// mentions, sort the types into candidates, then collect static BurstCompile methods and
        /// the producer Execute methods of job structs.
        /// </summary>
        private List<LibraryCompilationRequest> FindExecuteMethods(List<string> rootAssemblyPaths, bool includeRootAssemblyReferences)
        {
            var libraryCompilationRequests = new List<LibraryCompilationRequestBuilder>();
            // The earlier check forbids explicit assemblies in this mode, and clearing the list
            // leaves it holding only the roots and the assemblies they reference.
            _loadedAssemblies.Clear();

            // We can use a stack of types instead of a recursive approach
            var typeStack = new List<TypeToVisit>();

            // An existing declaring type implementation, store container type
            var declaringTypeMap = new Dictionary<string, TypeReference>();

            // A map of assemblies already visited
            var mapOfAlreadyVisitedAssemblies = new Dictionary<string, AssemblyDefinition>();

            // Root assemblies are kept separately so that the scan can tell types from roots apart
            // from types found only through references.
            var rootAssembliesLoaded = new List<AssemblyDefinition>();
            foreach (var asmNameRef in rootAssemblyPaths)
            {
                var asm = LoadAssembly(asmNameRef, _loadedAssemblies);
                rootAssembliesLoaded.Add(asm);
                // All roots share one visited map, so an assembly referenced by several roots is
                // resolved once.
                LoadAllAssemblyReferences(asm, mapOfAlreadyVisitedAssemblies);
            }
            
            // Recopy assemblies after the initial load, as after resolve order changed
            _loadedAssemblies.AddRange(mapOfAlreadyVisitedAssemblies.Values);

            // Two name sets are needed because the type list is walked twice: once to expand
            // nested types and once to classify types. Each pass must skip names already handled,
            // across all modules.
            var typeAlreadyVisited = new HashSet<string>();
            var moduleTypeAlreadyVisited = new HashSet<string>();

            // We avoid duplicates due to assemblies that would have been loaded from incremental and editor folder
            var setOfTypes = new HashSet<string>();

            // Collect types per assembly
            foreach (var asm in _loadedAssemblies)
            {
                // Each module builds its own working list, but the visited sets span all modules
                // and assemblies.
                foreach (var module in asm.Modules)
                {
                    var localTypesStack = new List<TypeReference>();

                    try
                    {
                        var typeDefinitions = module.GetTypes();
                        localTypesStack.AddRange(typeDefinitions);

                        foreach (var typeDefinition in typeDefinitions)
                        {
                            // Seeding the set with definitions keeps CollectGenericTypeInstances
                            // from adding those same names again, since it shares this set as its
                            // visited check.
                            setOfTypes.Add(typeDefinition.GetAssemblyQualifiedName());
                        }

                        // Adds closed generic instances such as List<int> that the assembly's
                        // metadata mentions, so that jobs which exist only as generic instances
                        // are found too.
                        CollectGenericTypeInstances(asm, localTypesStack, setOfTypes);
                    }
                    catch (Exception ex)
                    {
                        throw new BclAppException($"Unexpected exception while collecting types in assembly `{asm.FullName}`", ex);
                    }

                    // Process every type found
                    for (var typeIndex = 0; typeIndex < localTypesStack.Count; typeIndex++)
                    {
                        // The loop rereads Count on every pass, so nested types appended below are
                        // processed in the same loop.
                        var type = localTypesStack[typeIndex];
                        // In case of multiple jobs declared in the same module, we avoid duplicate instances
                        if (!moduleTypeAlreadyVisited.Add(type.GetAssemblyQualifiedName()))
                            continue;

                        TypeDefinition typeDefinition;
                        try
                        {
                            // A type whose definition cannot be loaded prints a colored warning
                            // and is skipped rather than failing the scan.
                            typeDefinition = type.StrictResolve();
                        }
                        catch (Exception ex)
                        {
                            EmitWarningForUnresolvedType(type, ex);
                            continue;
                        }

                        // Handle cases (nested...)
                        if (type is GenericInstanceType genericInstance)
                        {
                            foreach (var nestedType in typeDefinition.NestedTypes)
                            {
                                // When we have a generic instance and nested types, make sure that we also instantiate them
                                if (nestedType.GenericParameters.Count == genericInstance.GenericArguments.Count)
                                {
                                    // Nested types of a generic instance are instantiated with the
                                    // same arguments when their parameter counts match. Outer<T>
                                    // with a nested Inner has a copy of T, so for Outer<int> the
                                    // list also gets Inner<int>.
                                    var nestedGenericInstance = new GenericInstanceType(nestedType);

                                    foreach (var genericArg in genericInstance.GenericArguments)
                                    {
                                        nestedGenericInstance.GenericArguments.Add(genericArg);
                                    }

                                    localTypesStack.Add(nestedGenericInstance);
                                }
                            }
                        }
                        else
                        {
                            // Add any nested types
                            localTypesStack.AddRange(typeDefinition.NestedTypes);
                        }
                    }

                    // Second pass over the now complete list: it decides which types are worth
                    // visiting later.
                    foreach (var type in localTypesStack)
                    {
                        TypeDefinition typeDefinition;
                        try
                        {
                            typeDefinition = type.StrictResolve();
                        }
                        catch (Exception ex)
                        {
                            EmitWarningForUnresolvedType(type, ex);
                            continue;
                        }

                        // Guards against the same type reaching this point twice from different
                        // modules or through nested expansion.
                        if (!typeAlreadyVisited.Add(type.GetAssemblyQualifiedName()))
                            continue;

                        // Open generic classes and structs are skipped, while generic interfaces
                        // continue, since they may carry a job-producer attribute.
                        if (type.HasGenericParameters && !typeDefinition.IsInterface) // If a type has generic parameters, it could only be a job eithere because of "IJob{}" or inheritance of another job
                            continue;

                        // Check if it is a TestCompiler. Only JIT Tests are checked
                        try
                        {
                            // Types under the tests namespace, or types that carry
                            // BurstCompileAttribute themselves, are flagged so that their static
                            // methods are collected in pass 1.
                            bool isJitTest = typeDefinition.FullName.StartsWithFast("Burst.Compiler.IL.Tests") 
                                || typeDefinition.CustomAttributes.FirstOrDefault(
                                    a => a.AttributeType.FullName == "Unity.Burst.BurstCompileAttribute") != null;
                            
                            // Computed over all configured targets, not per group.
                            bool cpuIsX86 = Options.Targets.Any(target => target.IsX86());
                            bool cpuIsX64 = Options.Targets.Any(target => target.IsX64());

                            // Disable JIT Tests when the cpu target is not compatible
                            if (!cpuIsX86 && !cpuIsX64 && typeDefinition.Namespace == "Unity.Burst.Intrinsics" &&
                                typeDefinition.FullName.Contains("X86"))
                            {
                                // With no x86 or x64 target, intrinsics types whose names contain
                                // X86 are not scanned for static methods.
                                isJitTest = false;
                            }

                            // Don't collect interfaces unless it's an IJobSource and not a loose interface
                            bool isValidType = false;
                            // An interface carrying JobProducerTypeAttribute is recorded as
                            // mapping to the producer type from the attribute's first constructor
                            // argument. Interfaces without it are skipped entirely. Dictionary.Add
                            // cannot meet a duplicate key here, because the visited check above
                            // lets each name through once.
                            if (typeDefinition.IsInterface && !Options.OnlyStaticMethods)
                            {
                                // Find JobProducerTypeAttribute to glean information about what interface the job source uses
                                var jobProducerAttribute = typeDefinition.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Unity.Jobs.LowLevel.Unsafe.JobProducerTypeAttribute");

                                // If we can't find it, then just skip the type
                                if (jobProducerAttribute is null) continue;

                                // Otherwise, add the declaring type
                                declaringTypeMap.Add(type.GetAssemblyQualifiedName(), (TypeReference) jobProducerAttribute.ConstructorArguments[0].Value);
                            }
                            else if (typeDefinition.IsValueType() && !type.HasGenericParameters)
                            {
                                // Any non-generic struct becomes a pass-2 candidate, even without
                                // the test flag.
                                isValidType = true;
                            }

                            // Only collect static methods of types that are from the loaded assemblies (not from other referenced assemblies) in normal mode
                            bool isTypeFromKnownAssembly = rootAssembliesLoaded.Contains(type.Module.Assembly);
                            // Types from referenced assemblies are collected only when
                            // includeRootAssemblyReferences is set.
                            bool collectStaticMethods = includeRootAssemblyReferences || isTypeFromKnownAssembly;

                            // The flag stored with the type switches pass 1 on or off, while pass
                            // 2 runs for any struct. A plain struct from a root assembly is
                            // therefore visited only for its job interfaces.
                            if (collectStaticMethods && (isValidType || isJitTest))
                            {
                                typeStack.Add(new TypeToVisit(type, isJitTest));
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new BclAppException($"Unexpected exception while inspecting type `{type.GetAssemblyQualifiedName()}`", ex);
                        }
                    }
                }
            }

            // Iterate explicitly on all types
            foreach (var typeToVisit in typeStack)
            {
                // This loop runs only after every assembly has been classified, so
                // declaringTypeMap already holds producer interfaces from all assemblies,
                // whichever order they were scanned in.
                var type = typeToVisit.Type;

                TypeDefinition typeDef;
                try
                {
                    typeDef = type.StrictResolve();
                }
                catch (Exception ex)
                {
                    EmitWarningForUnresolvedType(type, ex);
                    continue;
                }

                // -------------------------------------------------------
                // Pass 1: collects all static methods, in particular JIT tests
                // -------------------------------------------------------
                if (typeToVisit.CollectStaticMethods)
                {
                    // Pass 1 takes every static method that GetBurstCompileAttribute accepts.
                    // Generic methods are skipped, and the rest are re-rooted on the visited type
                    // before being hashed and grouped.
                    try
                    {
                        var staticMethods = typeDef.Methods
                            .Where(m => m.IsStatic);
                        
                        foreach (var method in staticMethods)
                        {
                            // That helper returns null for ignored or CPU-specific tests and for
                            // tests expected to fail, so such methods are never added.
                            var burstCompileAttribute = GetBurstCompileAttribute(method.CustomAttributes);
                            
                            if (burstCompileAttribute != null)
                            {
                                try
                                {
                                    // We resolve the method from the type (necessary for generics)
                                    if (!method.HasGenericParameters)
                                    {
                                        // Re-rooting on type keeps the generic arguments of an
                                        // instance type such as Outer<int>, which a method taken
                                        // from the definition would lose.
                                        var resolvedMethod = ResolveMethod(type, method);
                                        var methodRef = new MethodReferenceWithLinkName(resolvedMethod, Options.MethodPrefix + HashMethod(resolvedMethod));
                                        AddMethodToGroup(libraryCompilationRequests, methodRef, burstCompileAttribute);
                                    }
                                }
                                catch (CompilerExceptionAssemblyResolution assemblyResolutionEx)
                                {
                                    // An assembly-resolution compiler error becomes a warning with
                                    // the formatted diagnostic text, and the loop moves to the
                                    // next method. Any other exception is wrapped by the outer
                                    // catch.
                                    var message = string.Format(DiagnosticFacts.GetMessageFormat(assemblyResolutionEx.DiagnosticId), assemblyResolutionEx.MessageArgs);
                                    Console.WriteLine($"Warning: {message}. in {type} ");
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new BclAppException($"Unexpected exception while collecting static methods for `{type.FullName}`", ex);
                    }
                }

                // -------------------------------------------------------
                // Pass 2: collects IJob and producers
                // -------------------------------------------------------
                if (typeDef.IsValueType())
                {
                    // The context substitutes the struct's own generic arguments into the
                    // interface arguments below.
                    var genericContext = GenericContext.From(type);

                    foreach (var interfaceImpl in typeDef.Interfaces)
                    {
                        var rawInterface = interfaceImpl.InterfaceType;
                        var resolvedInterface = rawInterface;
                        // Generic interface instances are resolved to their definition, because
                        // the map was keyed by definition names during classification.
                        if (rawInterface.IsGenericInstance)
                        {
                            resolvedInterface = rawInterface.StrictResolve();
                        }

                        // Try to resolve the type towards an IJobProducer (or another interface that is aliasing it)
                        if (declaringTypeMap.TryGetValue(resolvedInterface.GetAssemblyQualifiedName(), out var jobProducer))
                        {
                            try
                            {
                                // Make a generic instance of the job producer interface
                                var jobProducerInterface = new GenericInstanceType(jobProducer);

                                // with the job type
                                jobProducerInterface.GenericArguments.Add(type);

                                // and all generic arguments
                                if (rawInterface is GenericInstanceType rawGenericInstance)
                                {
                                    // The producer is instantiated with the job struct first and
                                    // then the interface's arguments. Struct S implementing an
                                    // interface I<float> that maps to producer P gives P<S,
                                    // float>.
                                    foreach (var genericArg in rawGenericInstance.GenericArguments)
                                    {
                                        jobProducerInterface.GenericArguments.Add(genericContext.Resolve(genericArg));
                                    }
                                }

                                var resolvedProducer = jobProducer.StrictResolve();

                                // The first producer method whose name equals
                                // ExecuteMethodNameToFind is used. If there is none, or it is
                                // generic, an exception naming the producer instance is thrown.
                                var executeMethod = resolvedProducer.Methods.FirstOrDefault(m => m.Name == Options.ExecuteMethodNameToFind);
                                if (executeMethod is null)
                                {
                                    throw new BclAppException($"The type `{jobProducerInterface}` does not contain an `{"Execute"}` method");
                                }

                                if (executeMethod.HasGenericParameters)
                                {
                                    throw new BclAppException($"`{"Execute"}` method of type `{jobProducerInterface}` has unresolved generic parameters: `{executeMethod.FullName}`");
                                }

                                // We resolve the Execute method from the type (necessary for generics, )
                                var resolvedExecuteMethod = new MethodReference(executeMethod.Name, executeMethod.ReturnType, jobProducerInterface);
                                // Parameter types are copied unchanged, still written in the
                                // producer's own generic parameters. Only the declaring type is
                                // the concrete instance.
                                foreach (var param in executeMethod.Parameters)
                                {
                                    resolvedExecuteMethod.Parameters.Add(new ParameterDefinition(param.Name, param.Attributes, param.ParameterType));
                                }

                                // Only a BurstCompileAttribute on the struct itself turns the
                                // Execute method into a compile target. That attribute then serves
                                // as the method-level attribute for options.
                                var burstCompileAttribute = typeDef.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Unity.Burst.BurstCompileAttribute");
                                if (burstCompileAttribute != null)
                                {
                                    var resolvedExecuteRef = new MethodReferenceWithLinkName(
                                        resolvedExecuteMethod,
                                        Options.MethodPrefix + HashMethod(resolvedExecuteMethod), typeDef);
                                    AddMethodToGroup(libraryCompilationRequests, resolvedExecuteRef, burstCompileAttribute);
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new BclAppException($"Unexpected exception while processing type `{type.FullName}`", ex);
                            }
                        }
                    }
                }
            }

            // Each builder becomes a LibraryCompilationRequest with the same suffix, and its
            // dictionary of groups becomes a plain list.
            var libRequests = libraryCompilationRequests.Select(x =>
            {
                var libraryRequest = new LibraryCompilationRequest(x.NameSuffix);
                libraryRequest.MethodGroups.AddRange(x.MethodGroups.Values);
                return libraryRequest;
            }).ToList();

            // With AlwaysCreateOutput, an empty scan still returns one request holding one empty
            // group built from the top-level options.
            if (libRequests.Count == 0 && Options.AlwaysCreateOutput)
            {
                var libraryRequest = new LibraryCompilationRequest();
                libRequests.Add(libraryRequest);
                libraryRequest.MethodGroups.Add(new MethodGroup((BclOptions) Options.Clone()));
            }

            return libRequests;
        }

        /// <summary>
        /// Prints in yellow and restores the previous console color in finally, even if writing
        /// fails.
        /// </summary>
        private static void EmitWarningForUnresolvedType(TypeReference type, Exception ex)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            try
            {
                Console.WriteLine($"Warning, Unable to load definition for type {type}. Skipping it. Reason: {ex.Message}");
            }
            finally
            {
                Console.ForegroundColor = color;
            }
        }

        /// <summary>
        /// Builds a reference with the method's name, return type and parameters, declared on the
        /// given type, which may be a generic instance. Parameter types are copied as they are, not
        /// substituted.
        /// </summary>
        private MethodReference ResolveMethod(TypeReference declaringType, MethodDefinition method)
        {
            // Create a method reference that is part of the declaringType
            var resolvedMethod =
                new MethodReference(method.Name, method.ReturnType, declaringType);

            // Copy over all generic parameters
            foreach (var genericParam in method.GenericParameters)
            {
                // Generic parameters are recreated with the new reference as their owner instead
                // of pointing at the original definition.
                resolvedMethod.GenericParameters.Add(new GenericParameter(genericParam.Name, resolvedMethod));
            }

            // Copy over all parameters
            foreach (var param in method.Parameters)
            {
                resolvedMethod.Parameters.Add(new ParameterDefinition(param.Name, param.Attributes, param.ParameterType));
            }

            resolvedMethod.HasThis = method.HasThis;
            // HasThis and the metadata token are copied from the definition so the reference keeps
            // its call kind and row.
            resolvedMethod.MetadataToken = method.MetadataToken;
            return resolvedMethod;
        }

        /// <summary>
        /// Finds closed generic instances by scanning metadata rows of the TypeSpec, MethodSpec and
        /// Field tables, then the type arguments of assembly-level attributes. Each row is looked
        /// up by token, row id counting up from 1, and every closed instance found is passed to the
        /// recursive overload.
        /// </summary>
        private static void CollectGenericTypeInstances(AssemblyDefinition assembly, List<TypeReference> types, HashSet<string> visited)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));

            // A metadata token keeps its row id in the low 24 bits, so 0x1000000 is one past the
            // largest possible row id.
            const int maxRid = 0x1000000;

            // Lookup TypeSpec metadata
            // First scans all type specification metadata in the module
            // Tokens are scanned by brute force, as the recursive scan of methods in Cecil can overflow the stack.
            foreach (var module in assembly.Modules)
            {
                // Type Spec
                for (int rid = 1; rid < maxRid; rid++)
                {
                    const int token = 0x1B000000;
                    // Row id 5 gives token 0x1B000005. A null lookup is treated as the end of the
                    // table and ends the loop.
                    var tmp = module.LookupToken(token | rid);
                    if (tmp is GenericInstanceType genericInstance)
                    {
                        // ContainsGenericParameter rules out open forms, such as a List<T> used
                        // inside generic code, which cannot be compiled as they are.
                        if (genericInstance.IsGenericInstance && !genericInstance.ContainsGenericParameter)
                        {
                            CollectGenericTypeInstances(genericInstance, types, visited);
                        }
                    } else if (tmp is null)
                    {
                        // If we are running out tokens, early exit
                        break;
                    }
                }

                // Method Spec
                for(int rid = 1; rid < maxRid; rid++)
                {
                    const int token = 0x2B000000;
                    var tmp = module.LookupToken(token | rid);
                    if (tmp is GenericInstanceMethod genericInstanceMethod)
                    {
                        // A call such as Foo<Wrapper<int>>() contributes Wrapper<int> through its
                        // method arguments.
                        foreach (var typeArg in genericInstanceMethod.GenericArguments)
                        {
                            // Only add constructed type if the type is not generic
                            if (typeArg.IsGenericInstance && !typeArg.ContainsGenericParameter)
                            {
                                CollectGenericTypeInstances(typeArg, types, visited);
                            }
                        }
                    } else if (tmp is null)
                    {
                        // If we are running out tokens, early exit
                        break;
                    }
                }

                // Field
                for(int rid = 1; rid < maxRid; rid++)
                {
                    const int token = 0x04000000;
                    var tmp = module.LookupToken(token | rid);
                    // A field declared as Wrapper<float> contributes Wrapper<float>.
                    if (tmp is FieldReference fieldReference)
                    {
                        var fieldType = fieldReference.FieldType;
                        if (fieldType.IsGenericInstance && !fieldType.ContainsGenericParameter)
                        {
                            CollectGenericTypeInstances(fieldType, types, visited);
                        }
                    } else if (tmp is null)
                    {
                        // If we are running out tokens, early exit
                        break;
                    }
                }
            }
            
            // Custom Attributes
            foreach (var attr in assembly.CustomAttributes)
            {
                // Only constructor arguments whose value is a TypeReference, as from
                // typeof(X<int>), are followed.
                foreach (var param in attr.ConstructorArguments)
                {
                    if (param.Value is TypeReference typeRef)
                    {
                        CollectGenericTypeInstances(typeRef, types, visited);
                    }
                }
            }
        }

        /// <summary>
        /// Records a closed generic instance, then follows its base type and its generic arguments.
        /// For Job&lt;Box&lt;float&gt;&gt; deriving from Base&lt;Box&lt;float&gt;&gt;, this adds
        /// Job&lt;Box&lt;float&gt;&gt;, then Base&lt;Box&lt;float&gt;&gt;, then Box&lt;float&gt;.
        /// float is skipped as primitive, and the revisit of Box&lt;float&gt; stops at the visited
        /// check.
        /// </summary>
        private static void CollectGenericTypeInstances(TypeReference type, List<TypeReference> types, HashSet<string> visited)
        {
            if (type.IsPrimitive)
                return;

            // We are only visiting a given type once
            if (!visited.Add(type.GetAssemblyQualifiedName()))
                return;

            if (type.IsGenericInstance && !type.ContainsGenericParameter)
            {
                types.Add(type);

                // Recursively visit the base type
                var typedefinition = type.Resolve();
                if (typedefinition != null && typedefinition.BaseType != null)
                {
                    // The base type is declared in terms of the definition's parameters, so it is
                    // resolved in the instance's context to get Base<Box<float>> and not Base<T>.
                    var baseResolveType = GenericContext.From(type).Resolve(typedefinition.BaseType);
                    CollectGenericTypeInstances(baseResolveType, types, visited);
                }
            }

            if (type is GenericInstanceType genericInstance)
            {
                foreach (var arg in genericInstance.GenericArguments)
                {
                    // Skip primitive
                    if (arg.IsPrimitive)
                        continue;
                    CollectGenericTypeInstances(arg, types, visited);
                }
            }
        }


        /// <summary>
        /// Runs every library request in parallel and returns one result per request. Requests are
        /// queued and then closed for adding, so each LibraryThread's consuming loop ends once the
        /// queue is drained, and results are gathered in the order they finish.
        /// </summary>
        public BclResult CompileAndLink(List<LibraryCompilationRequest> libraryCompilationRequests)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var tototalTimer = System.Diagnostics.Stopwatch.StartNew();

            if (libraryCompilationRequests is null)
            {
                throw new ArgumentNullException(nameof(libraryCompilationRequests));
            }

            var libraryCompilationRequestQueue = new BlockingCollection<LibraryCompilationRequest>();
            var resultQueue = new BlockingCollection<LibraryCompilationResult>();

            // We don't need more threads than number of methods to compile
            var numCompilerThreads = Math.Min(Options.Threads, libraryCompilationRequests.Count);
            // At most one LibraryThread per request: 8 threads allowed with 3 requests gives 3
            // LibraryThreads. With no requests, no thread is created and the result loop below
            // never runs.
            LibraryThread[] compilerThreads = new LibraryThread[numCompilerThreads];
            for (int i = 0; i < numCompilerThreads; ++i)
            {
                // Create dedicated copy of the Loader
                var thread = new LibraryThread(i, libraryCompilationRequestQueue, resultQueue, Options, _assemblyLoader, _hashCacheAssemblyStore, _pdbCache, _aotCompiler.Backend, Options.Threads == 1);
                // The last constructor argument is true when only one thread is allowed. That
                // disables chunking, so each method group compiles as a single batch.
                thread.Start();
                compilerThreads[i] = thread;
            }

            if (Options.LogTimings)
            {
                // Labels are padded to 40 characters and times right-aligned in 7, so the lines
                // form a table.
                Console.WriteLine($"    {"Create Threads:",-40}{tototalTimer.ElapsedMilliseconds,7:0}ms");
                tototalTimer = System.Diagnostics.Stopwatch.StartNew();
            }

            // The class does not override equality, so requests are matched by reference.
            var expectedResults = new HashSet<LibraryCompilationRequest>();

            // Process all streamed requests
            foreach (var request in libraryCompilationRequests)
            {
                expectedResults.Add(request);
                libraryCompilationRequestQueue.Add(request);
            }

            // Without CompleteAdding, the LibraryThreads would wait forever for more requests once
            // the queue ran empty.
            libraryCompilationRequestQueue.CompleteAdding();

            if (Options.LogTimings)
            {
                Console.WriteLine($"    {"Schedule Compilations:",-40}{tototalTimer.ElapsedMilliseconds,7:0}ms");
                tototalTimer = System.Diagnostics.Stopwatch.StartNew();
            }

            // Collect all results
            var result = new BclResult(numCompilerThreads + compilerThreads.Sum(x => x.NumCompilerThreads));

            // The thread count given to BclResult counts library threads plus all their compiler
            // threads. In single-library mode with 4 threads and 2 requests, that is 2 + 2×4 = 10.
            try
            {
                while (expectedResults.Count > 0)
                {
                    // Take blocks until some LibraryThread posts a result. A failed library
                    // arrives as a result carrying its exception, which is rethrown here and ends
                    // collection.
                    var r = resultQueue.Take();
                    expectedResults.Remove(r.Request);
                    if (r.CompilerException != null)
                    {
                        throw r.CompilerException;
                    }

                    result.LibraryResults.Add(r.LibraryResult);
                }
            }
            finally
            {
                foreach (var thread in compilerThreads)
                {
                    // Dispose closes each LibraryThread's compiler queue and cleans up its
                    // compiler, even when collection threw. It does not join the threads, which
                    // are background threads.
                    thread.Dispose();
                }
            }

            if (Options.LogTimings)
            {
                Console.WriteLine($"    {"Received Results:",-40}{tototalTimer.ElapsedMilliseconds,7:0}ms");
                Console.WriteLine($"    {"Total:",-40}{sw.ElapsedMilliseconds,7:0}ms");
            }

            return result;
        }

        /// <summary>
        /// Does nothing without an output folder. Otherwise every compiled method becomes a call
        /// into the native library, job Execute methods through a generated P/Invoke wired into the
        /// job struct, and each touched module is written to the output folder along with other
        /// assemblies from the same folders.
        /// </summary>
        public void ProducePatchedAssemblies(List<MethodGroup> listOfMethodGroups)
        {
            if (Options.PatchedAssembliesOutputFolder == null)
            {
                return;
            }
            
            string moduleName = null;
            if (Options.Platform == TargetPlatform.Windows)
            {
                // On Windows the module name drops the extension, so "foo.dll" becomes "foo".
                // Elsewhere the full file name is kept.
                moduleName = Path.GetFileNameWithoutExtension(Options.PinvokeNameToPatch);
            }
            else
            {
                moduleName = Path.GetFileName(Options.PinvokeNameToPatch);
            }
            
            var moduleReferenceNativeLibraryPinvokeToPatch = new ModuleReference(moduleName);

            AssemblyDefinition engineShimAssembly = null;
            TypeDefinition jobUtility = null;
            // Job patching needs a core runtime assembly, taken from the first of two names that
            // is loaded, and its JobsUtility type. If neither assembly is loaded this throws, and
            // First throws if the type is missing.
            if (!Options.OnlyStaticMethods)
            {
                
                engineShimAssembly = _loadedAssemblies.FirstOrDefault(asm => asm.Name.Name == "Unity.Runtime");
                if (engineShimAssembly == null)
                {
                    engineShimAssembly = _loadedAssemblies.FirstOrDefault(asm => asm.Name.Name == "Unity.ZeroJobs");
                }
                if (engineShimAssembly == null)
                {
                    throw new ArgumentException("Failed to find the DOTS Runtime core assembly Unity.Runtime or its older version Unity.ZeroJobs");
                }

                jobUtility = engineShimAssembly.MainModule.Types.First(i => i.FullName == "Unity.Jobs.LowLevel.Unsafe.JobsUtility");
            }

            var newDiagBag = new DiagnosticBag();
            // A separate target machine, compiler and backend module are set up here only to
            // measure marshalled job structs. The module is ended and the context destroyed at the
            // end of the method.
            var newmachine = _backend.CreateTargetMachine(Options.Platform, Options.Target, Options.IsForJit, Options.ObjectFormat, Options.FloatPrecision, Options.OptimizationLevel, Options.FloatMode);
            var newc = new ILCompiler(_aotCompiler.Backend, newmachine, newDiagBag);
            var newcontext = _backend.CreateContext();
            var M = _backend.BeginModule(newcontext, "ManagedJobTypes");

            if (!Options.OnlyStaticMethods)
            {
                // Marshalling helpers are initialized with every loaded assembly before any job
                // type is patched.
                MarshallingForDotsRuntime.Initialize(_loadedAssemblies);
            }

            // patch pinvoke
            var patchedModuleRefs = new HashSet<ModuleReference>();
            var directoriesUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var methodGroup in listOfMethodGroups)
            {
                foreach (var method in methodGroup.Methods)
                {
                    if (!Options.OnlyStaticMethods)
                    {
                        // Producer Execute methods found by discovery are declared on generic
                        // instances such as P<S>, so they take this path and are never turned into
                        // P/Invoke stubs themselves.
                        if (method.MethodReference.HasGenericParameters || method.MethodReference.DeclaringType.HasGenericParameters || method.MethodReference.DeclaringType.IsGenericInstance)
                        {
                            PatchGetExecuteMethod(engineShimAssembly, jobUtility, moduleReferenceNativeLibraryPinvokeToPatch, method);

                            if (Options.EnableJobMarshalling)
                            {
                                TypeReference jobType;
                                TypeReference jobWrapperType;
                                // Without a matching Execute overload, marshalling is skipped for
                                // this method, but its GetExecuteMethod patch is already in place.
                                if (!GetJobTypeFromJobProducerExecute(method, out jobWrapperType, out jobType))
                                    continue;

                                // The size stays -1 when no marshal job type is generated.
                                // Otherwise it is the compiled byte size of the wrapper type.
                                int marshalledJobSize = -1;
                                TypeReference unityRuntimeProducerJobTypeGeneric;

                                bool createMarshalJob = MarshallingForDotsRuntime.GenerateMarshalJobType(jobWrapperType.Module, jobWrapperType, out unityRuntimeProducerJobTypeGeneric);

                                if (createMarshalJob)
                                {
                                    var c = newc.CompileType(jobWrapperType, Burst.Compiler.IL.Syntax.TypeUsage.EmbeddedDeclaration);
                                    marshalledJobSize = (int) c.Size;
                                }

                                MarshallingForDotsRuntime.PatchGetUnmanagedJobSize(jobType, marshalledJobSize);
                                MarshallingForDotsRuntime.PatchMarshalJob(jobUtility, jobWrapperType, jobType, unityRuntimeProducerJobTypeGeneric, createMarshalJob);
                            }

                            continue;
                        }
                    }

                    // Any other method loses its IL body and becomes a cdecl P/Invoke whose entry
                    // point is its link name in the native module, so a method with link name
                    // "abc" calls the export "abc".
                    var methodDef = method.MethodReference.Resolve();
                    methodDef.Body = null;
                    methodDef.Attributes |= MethodAttributes.PInvokeImpl;
                    methodDef.ImplAttributes |= MethodImplAttributes.PreserveSig;
                    methodDef.PInvokeInfo = new PInvokeInfo(PInvokeAttributes.CallConvCdecl, method.LinkName, moduleReferenceNativeLibraryPinvokeToPatch);
                }
            }

            // The constructor sets LoadDebugSymbols whenever an output folder is given, so symbols
            // are written for every module that has them.
            var writerParameters = new WriterParameters {WriteSymbols = _assemblyLoader.LoadDebugSymbols};

            foreach (var methodGroup in listOfMethodGroups)
            {
                foreach (var method in methodGroup.Methods)
                {
                    // Each module is written once, however many of its methods were compiled. Its
                    // folder is remembered so that neighbouring assemblies can be copied out
                    // below.
                    var module = method.MethodReference.Module;
                    if (patchedModuleRefs.Contains(module))
                    {
                        continue;
                    }

                    patchedModuleRefs.Add(module);
                    module.ModuleReferences.Add(moduleReferenceNativeLibraryPinvokeToPatch);
                    directoriesUsed.Add(Path.GetDirectoryName(module.FileName));
                    // Output goes to current directory, then output folder, then module name.
                    // Modules without symbols are written with WriteSymbols off so the writer does
                    // not look for them.
                    module.Write(Path.Combine(Path.Combine(Environment.CurrentDirectory, Options.PatchedAssembliesOutputFolder), module.Name), module.HasSymbols ? writerParameters : new WriterParameters {WriteSymbols = false});
                }
            }

            // copy everything in the same directory as a patched assembly 
            foreach (var asm in _loadedAssemblies)
            {
                // Skips the module named "CommonLanguageRuntimeLibrary", modules already written,
                // and assemblies from folders that held no patched module.
                var module = asm.MainModule;
                if (module.Name == "CommonLanguageRuntimeLibrary" || patchedModuleRefs.Contains(module) || !directoriesUsed.Contains(Path.GetDirectoryName(module.FileName)))
                    continue;
                var path = Path.Combine(Path.Combine(Environment.CurrentDirectory, Options.PatchedAssembliesOutputFolder), module.Name);
                try
                {
                    module.Write(path, module.HasSymbols ? writerParameters : new WriterParameters {WriteSymbols = false});
                }
                catch (NotSupportedException) // write doesn't support buckets yet, so just copy
                {
                    // If Cecil cannot write the module, the original file is copied over any
                    // existing output instead.
                    File.Copy(asm.MainModule.FileName, path, overwrite: true);
                }
            }

            _backend.EndModule(M);
            _backend.DestroyContext(newcontext);
        }

        /// <summary>
        /// Finds the job wrapper and job types for a producer Execute method. The producer is
        /// resolved in the method's context and its five-parameter Execute overload is found by
        /// parameter shape. The first parameter's type, with any by-ref removed, becomes the
        /// imported wrapper type, and the producer's first generic argument becomes the job type.
        /// Returns false with null outputs when no overload matches.
        /// </summary>
        private bool GetJobTypeFromJobProducerExecute(MethodReferenceWithLinkName methodRef, out TypeReference jobWrapperType, out TypeReference jobType)
        {
            var typeResolver = TypeResolver.For(methodRef.TypeReference, methodRef.MethodReference);
            var jobProducer = typeResolver.Resolve(methodRef.MethodReference.DeclaringType);
            var jobProducerDefinition = jobProducer.Resolve();
            var jobProducerTypeResolver = TypeResolver.For(jobProducer);
            // The overload must be named Execute, with IntPtr parameters at positions 1 and 2 and
            // a by-ref JobRanges at position 3. Other Execute overloads are ignored.
            var executeDefinition = jobProducerDefinition.Methods.FirstOrDefault(m =>
                    m.Parameters.Count == 5 &&
                    m.Parameters[1].ParameterType.MetadataType == MetadataType.IntPtr &&
                    m.Parameters[2].ParameterType.MetadataType == MetadataType.IntPtr &&
                    m.Parameters[3].ParameterType.Name == "JobRanges&" &&
                    m.Name == "Execute")
                ;

            if (executeDefinition == null)
            {
                jobWrapperType = null;
                jobType = null;
                return false;
            }

            var executeMethod = jobProducerTypeResolver.Resolve(executeDefinition);
            var jobWrapperMaybeByRef =
                    executeMethod.Parameters[0]
                        .ParameterType;
            jobWrapperType = jobProducerTypeResolver.Resolve(jobWrapperMaybeByRef.IsByReference ? ((jobWrapperMaybeByRef as ByReferenceType)).ElementType : jobWrapperMaybeByRef);
            jobWrapperType = MarshallingForDotsRuntime.CreateImportedType(jobWrapperType.Module, jobWrapperType);

            // The producer must be a generic instance, and its first argument is the user job
            // struct, as built by FindExecuteMethods.
            jobType = ((jobProducer as GenericInstanceType)).GenericArguments.First();
            return true;
        }

        // only called on Execute method
        private void PatchGetExecuteMethod(AssemblyDefinition engineShimAssembly, TypeDefinition jobUtilityDef, ModuleReference moduleRef, MethodReferenceWithLinkName m)
        {
            // The new P/Invoke lives in storage returned for this method reference. Parameter
            // types are imported into that storage's module, not the user's module.
            var smallestAligned64BitsPInvokesAssemblyDef = MarshallingForDotsRuntime.GetOrCreatePInvokeStorage(m.MethodReference);

            // The stub is public and static and named after the link name, so the managed name and
            // the native entry point are the same.
            var newPinvoke = new MethodDefinition(m.LinkName, MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PInvokeImpl, m.MethodReference.ReturnType);

            foreach (var param in m.MethodReference.Parameters)
            {
                // Pointer, by-ref and in parameters all become IntPtr, so "ref MyJob data" turns
                // into an IntPtr while "int index" keeps its name, attributes and type.
                if (param.IsIn || param.ParameterType.IsByReference || param.ParameterType.IsPointer)
                {
                    newPinvoke.Parameters.Add(new ParameterDefinition(smallestAligned64BitsPInvokesAssemblyDef.Module.ImportReference(typeof(IntPtr))));
                }
                else
                {
                    newPinvoke.Parameters.Add(new ParameterDefinition(param.Name, param.Attributes, smallestAligned64BitsPInvokesAssemblyDef.Module.ImportReference(param.ParameterType)));
                }
            }

            // Add the new module ref to the mimimalPInvoke Assembly ref
            newPinvoke.ImplAttributes |= MethodImplAttributes.PreserveSig;
            newPinvoke.PInvokeInfo = new PInvokeInfo(Mono.Cecil.PInvokeAttributes.CallConvCdecl, m.LinkName, moduleRef);
            // Marks the stub with the first constructor of NativePInvokeCallbackAttribute from the
            // core assembly. First throws if that type is missing there.
            newPinvoke.CustomAttributes.Add(new CustomAttribute(smallestAligned64BitsPInvokesAssemblyDef.Module.ImportReference(engineShimAssembly.MainModule.Types.First(t => t.FullName == "NativePInvokeCallbackAttribute").GetConstructors().First())));


            // Add pinvoke to mimimalPInvoke assembly
            smallestAligned64BitsPInvokesAssemblyDef.Methods.Add(newPinvoke);

            // Patch GetExecuteMethod method in user assembly
            var userJobStruct = ((m.MethodReference.DeclaringType as GenericInstanceType)).GenericArguments.First();
            // The job struct is the first generic argument of the producer instance that declares
            // Execute.
            AddPinvokeToGetExecuteMethod(userJobStruct, jobUtilityDef, newPinvoke);
        }
        /// <summary>
        /// Makes the job struct's generated GetExecuteMethod return a delegate bound to the new
        /// P/Invoke. If no method whose full name contains "GetExecuteMethod_Gen" exists, nothing
        /// is patched.
        /// </summary>
        private void AddPinvokeToGetExecuteMethod(TypeReference userJobStructRef, TypeDefinition jobUtilityDef, MethodDefinition newPinvoke)
        {
            // Get GetExecuteMethod method
            var userJobStructDef = userJobStructRef.Resolve();

            // The delegate type is the first JobsUtility nested type with either of the two names.
            // Methods[0] of its definition is taken as the constructor.
            var userModule = userJobStructRef.Module;
            // Find delegate to be created
            var delegateTypeRef = userModule.ImportReference(jobUtilityDef.NestedTypes.First(i => i.Name == "ManagedJobForEachDelegate" || i.Name == "ManagedJobExecuteDelegate").Resolve());
            // Get the delegate's constructor method
            var delegateConstructor = userModule.ImportReference(delegateTypeRef.Resolve().Methods[0]);

            // The method to patch
            var GetExecuteMethodDef = userJobStructDef.Methods.FirstOrDefault(mdef => mdef.FullName.Contains("GetExecuteMethod_Gen"));
            if (GetExecuteMethodDef == null)
            {
                return;
            }

            var il = new List<Instruction>();
            // The pushed null is the delegate target, since the P/Invoke is static. ldftn loads
            // its function pointer and newobj builds the delegate that ret returns.
            il.Add(Instruction.Create(OpCodes.Ldnull));
            il.Add(Instruction.Create(OpCodes.Ldftn, userModule.ImportReference(newPinvoke)));
            il.Add(Instruction.Create(OpCodes.Newobj, delegateConstructor));
            il.Add(Instruction.Create(OpCodes.Ret));

            // The IL is handed over together with the job struct reference, which keys the branch
            // this IL goes into.
            MarshallingForDotsRuntime.IterativelyAddOrExpandIfElse(GetExecuteMethodDef, userJobStructRef, il);
        }

        /// <summary>
        /// Accepts "method--link". "M--abc" gives method "M" and link "abc". With no "--", or one
        /// at index 0 such as "--abc", the whole string is the method name and the link name is
        /// MethodPrefix plus HashMethodName of it.
        /// </summary>
        private MethodReferenceWithLinkName DecodeMethod(string methodAndHash)
        {
            var methodName = methodAndHash;
            string linkName = null;

            var index = methodAndHash.IndexOf("--", StringComparison.Ordinal);
            if (index > 0)
            {
                methodName = methodAndHash.Substring(0, index);
                linkName = methodAndHash.Substring(index + 2);
            }
            else
            {
                // Assume that the method has been encoded with -print-hash
                linkName = Options.MethodPrefix + HashMethodName(methodName);
            }

            // Decode String encoding of MethodId and find method
            var descInfo = CecilInterop.DecodeMethodFromString(methodName);
            // Resolved through the root loader, so the method must live in an assembly that loader
            // can reach.
            var method = _assemblyLoader.Resolve(descInfo);
            return new MethodReferenceWithLinkName(method, linkName);
        }

        /// <summary>
        /// xxHash64 with seed 0 over the name, printed as 16 uppercase hex digits, so a hash of
        /// 0xAB prints as "00000000000000AB".
        /// </summary>
        private static string HashMethodName(string methodName)
        {
            var hash = xxHash.Create64(0);
            hash.Write(methodName);
            return hash.Compute().ToString("X16");
        }

        // Fully resolves a method reference (this is needed for some signatures generic instance returned by ldelem, or array type specification) because if we don't we get errors in HindleyMilner
        public static MethodReference FullyResolve(MethodReference methodRef)
        {
            // The return type comes from the definition and parameter types from the reference.
            // Every type is substituted with the declaring type's generic arguments and rebuilt
            // from its definition. Generic method parameters are not carried over.
            var genericContext = GenericContext.From(methodRef.DeclaringType);
            
            var methodDef = methodRef.Resolve();
            // Create a method reference that is part of the declaringType
            var declaringType = FullyResolve(methodRef.DeclaringType, genericContext);
            var returnType = FullyResolve(methodDef.ReturnType, genericContext);

            var resolvedMethod = new MethodReference(methodDef.Name, returnType, declaringType);

            // Copy over all parameters
            foreach (var param in methodRef.Parameters)
            {
                var parameterType = FullyResolve(param.ParameterType, genericContext);
                resolvedMethod.Parameters.Add(new ParameterDefinition(param.Name, param.Attributes, parameterType));
            }
            
            return resolvedMethod;
        }
        
        /// <summary>
        /// Substitutes generic parameters, resolves to the definition, and builds a fresh reference
        /// from namespace, name, module and scope, keeping the declaring type for nested types.
        /// Generic arguments are resolved recursively, then pointer and by-ref layers from the
        /// input are put back. With T = int, "ref List&lt;T&gt;" becomes List&lt;int&gt;&amp;.
        /// </summary>
        private static TypeReference FullyResolve(TypeReference tyRef, GenericContext ctx)
        {
            var resolvedTypeRef = ctx.Resolve(tyRef);
            var typeDef = resolvedTypeRef.StrictResolve();
            var baseTypeRef = new TypeReference(typeDef.Namespace, typeDef.Name, typeDef.Module, typeDef.Scope);            
            if (typeDef.IsNested)
            {
                baseTypeRef.DeclaringType = typeDef.DeclaringType;
            }
            
            GenericInstanceType genericInstanceType = resolvedTypeRef as GenericInstanceType;
            // A by-ref or pointer wraps the instance one level down, so List<int>& is unwrapped
            // once to reach List<int>.
            if (genericInstanceType == null && resolvedTypeRef is TypeSpecification)
            {
                // Cover nested/byref generic instances
                genericInstanceType =((TypeSpecification) resolvedTypeRef).ElementType as GenericInstanceType;
            }

            if (genericInstanceType != null)
            {
                var genericInstance = new GenericInstanceType(baseTypeRef);
                foreach (var arg in genericInstanceType.GenericArguments)
                {
                    genericInstance.GenericArguments.Add(FullyResolve(arg, ctx));
                }

                baseTypeRef = genericInstance;
            }

            baseTypeRef = MakeTypeSpecification(tyRef, baseTypeRef);
            return baseTypeRef;
            
            // Rebuilds the layers from the inside out: for T*&, the recursion reaches the root R
            // and returns R, then R*, then R*&, keeping the original order.
            TypeReference MakeTypeSpecification(TypeReference typeRef, TypeReference rootElementType)
            {
                if (typeRef is PointerType pointerType)
                {
                    return MakeTypeSpecification(pointerType.ElementType, rootElementType).MakePointerType();
                }
                
                if (typeRef is ByReferenceType byRefType)
                {
                    return MakeTypeSpecification(byRefType.ElementType, rootElementType).MakeByReferenceType();
                }

                return rootElementType;
            }
        }

        /// <summary>
        /// Link names from this hash depend only on the encoded, fully resolved signature. The same
        /// method reached through different discovery paths gets one link name, and MethodGroup
        /// deduplicates on that name.
        /// </summary>
        private string HashMethod(MethodReference methodRef)
        {
            // Make sure we are resolving the full type
            var resolvedMethod = FullyResolve(methodRef);
            var encodedMethodString = CecilInterop.EncodeMethodToString(resolvedMethod);
            var builder = new Burst.Compiler.IL.Helpers.Hash128Builder();
            builder.Write(encodedMethodString);
            var finalString = builder.Build();
            return finalString.ToString();
        }

        /// <summary>
        /// Wraps any failure from Path.Combine so that the message names both inputs.
        /// </summary>
        private static string SafePathCombine(string path, string path2)
        {
            try
            {
                return Path.Combine(path, path2);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Unable to combine path `{path}` with `{path2}`. Reason: {ex.Message}", ex);
            }
        }
        
        // Only used to extract options, not for actual attribute parsing
        private static CustomAttribute GetBurstCompileAttribute(Collection<Mono.Cecil.CustomAttribute> attributes)
        {
            // Scans the attributes in order. Ignore, TestCpu, LLVMMinimumVersion or
            // OptimizationsOnly make the method ineligible wherever they appear. A later
            // BurstCompile or TestCompiler attribute replaces an earlier result.
            CustomAttribute result = null;
            foreach (var attr in attributes)
            {
                switch (attr.AttributeType.FullName)
                {
                    case "Unity.Burst.BurstCompileAttribute":
                        result = attr;
                        break;

                    case "NUnit.Framework.IgnoreAttribute":
                        return null;
                    
                    case "Burst.Compiler.IL.Tests.TestCpuAttribute":
                        return null;

                    case "Burst.Compiler.IL.Tests.TestCompilerAttribute":
                        foreach (var field in attr.Properties)
                        {
                            switch (field.Name)
                            {
                                // A TestCompiler expecting a compiler exception is excluded, while
                                // false lets the property loop continue.
                                case "ExpectCompilerException":
                                    bool value = (bool) field.Argument.Value;
                                    if (value)
                                    {
                                        return null;
                                    }
                                    break;
                                // Any TargetCpu property excludes the method from this discovery
                                // path.
                                case "TargetCpu":
                                    return null;
                            }
                        }

                        // A TestCompiler attribute can be the result, and GetOptionsFromAttribute
                        // ignores non-BurstCompile attributes. Such methods therefore compile with
                        // the top-level options, except where the assembly-level attribute fills a
                        // value.
                        result = attr;
                        break;

                    case "Burst.Compiler.IL.Tests.LLVMMinimumVersionAttribute":
                        return null;
                    
                    case "Burst.Compiler.IL.Tests.OptimizationsOnlyAttribute":
                        return null;
                    
                }
            }
            return result;
        }

        public void ValidateExternalToolChain()
        {
            _aotCompiler.ValidateExternalToolChain(Options);
        }

        public string DetermineLLVMBackend()
        {
            return _aotCompiler.DetermineLLVMBackend(Options);
        }

        /// <summary>
        /// Collects groups for one future library while discovery runs. The key is the dumped
        /// options text, which is dropped when the builder becomes a LibraryCompilationRequest.
        /// </summary>
        private sealed class LibraryCompilationRequestBuilder
        {
            public readonly string NameSuffix;

            public readonly Dictionary<string, MethodGroup> MethodGroups;

            public LibraryCompilationRequestBuilder(string nameSuffix = null)
            {
                NameSuffix = nameSuffix;
                MethodGroups = new Dictionary<string, MethodGroup>();
            }
        }

        /// <summary>
        /// Methods that compile with one set of options. Methods is a read-only view of the same
        /// list AddMethod fills, so additions show up in it. The export and import collections are
        /// filled by LibraryThread from compiler results.
        /// </summary>
        public class MethodGroup
        {
            private readonly List<MethodReferenceWithLinkName> _methods;
            private readonly HashSet<string> _hashMethods;

            public readonly BclOptions Options;

            public readonly IReadOnlyList<MethodReferenceWithLinkName> Methods;

            public readonly List<FunctionExport> ExportedFunctions;

            public readonly HashSet<FunctionImport> ImportedFunctions;

            public MethodGroup(BclOptions options)
            {
                Options = options;
                _methods = new List<MethodReferenceWithLinkName>();
                _hashMethods = new HashSet<string>();
                Methods = _methods;
                ExportedFunctions = new List<FunctionExport>();
                ImportedFunctions = new HashSet<FunctionImport>();
            }

            public void AddMethod(MethodReferenceWithLinkName method)
            {
                Guard.Assert(method.LinkName != null);
                // A second method with an existing link name is dropped without notice, and the
                // first one stays.
                if (_hashMethods.Add(method.LinkName))
                {
                    _methods.Add(method);
                }
            }

            public void AddMethods(IEnumerable<MethodReferenceWithLinkName> methods)
            {
                foreach (var method in methods)
                {
                    AddMethod(method);
                }
            }
        }

        /// <summary>
        /// The flag turns pass 1, static method collection, on or off for one candidate type.
        /// </summary>
        private readonly struct TypeToVisit
        {
            public readonly TypeReference Type;
            public readonly bool CollectStaticMethods;

            public TypeToVisit(TypeReference type, bool collectStaticMethods)
            {
                Type = type;
                CollectStaticMethods = collectStaticMethods;
            }
        }

        // A thread that does the LLVM linking asynchronously
        private sealed class LibraryThread : IDisposable
        {
            /// <summary>
            /// Request and result queues shared by all LibraryThreads. The compiler queues below
            /// belong to this LibraryThread and its own CompilerThreads only.
            /// </summary>
            private readonly BlockingCollection<LibraryCompilationRequest> _input;
            private readonly BlockingCollection<LibraryCompilationResult> _results;
            private readonly BlockingCollection<CompilerRequest> _compilerInput;
            private readonly BlockingCollection<CompilerResult> _compilerResults;
            private readonly int _threadId;
            private readonly Thread _thread;
            private readonly BclOptions _options;
            private readonly zzzUnity.Burst.CodeGen.AssemblyLoader _rootAssemblyLoader;
            private readonly AotCompiler _aotCompiler;
            private readonly PortablePdbCache _pdbCache;
            private readonly bool _disableChunk;
            private readonly CompilerThread[] _compilerThreads;
            /// <summary>
            /// Counts this LibraryThread's compiler threads so that CompileAndLink can total them
            /// for BclResult.
            /// </summary>
            public readonly int NumCompilerThreads;

            /// <summary>
            /// Compiler threads start right away in the constructor, while the library thread
            /// itself starts only when Start is called. The shared backend must be a
            /// ChainCompilerBackend whose next backend is a StandardCompilerBackend, or the casts
            /// throw.
            /// </summary>
            public LibraryThread(int id, BlockingCollection<LibraryCompilationRequest> input,
                BlockingCollection<LibraryCompilationResult> results,
                BclOptions options, zzzUnity.Burst.CodeGen.AssemblyLoader rootAssemblyLoader, HashCacheAssemblyStore hashCacheAssemblyStore,
                PortablePdbCache pdbCache, ExtendedCompilerBackend sharedBackend, bool disableChunk)
            {
                _threadId = id;
                _options = options;
                _rootAssemblyLoader = rootAssemblyLoader;
                _pdbCache = pdbCache;
                _disableChunk = disableChunk;

                _input = input;
                _results = results;

                _compilerInput = new BlockingCollection<CompilerRequest>();
                _compilerResults = new BlockingCollection<CompilerResult>();

                _aotCompiler = new AotCompiler((StandardCompilerBackend)((ChainCompilerBackend)sharedBackend).NextBackend, options);

                _thread = new Thread(Run)
                {
                    IsBackground = true,
                    Name = $"Burst AOT Compiler Thread #{_threadId}",
                };
                
                // In single-library mode every library thread gets the full thread count, so 4
                // threads gives 4 compiler threads. Any other mode gets 1.
                NumCompilerThreads = _options.OutputMode == BclOutputMode.SingleLibrary ? _options.Threads : 1;
                _compilerThreads = new CompilerThread[NumCompilerThreads];
                for (int i = 0; i < NumCompilerThreads; ++i)
                {
                    // Thread ids join library and compiler index, so the third compiler of library
                    // thread 0 is "0_2".
                    var thread = new CompilerThread($"{_threadId}_{i}", _aotCompiler.Backend, _rootAssemblyLoader, hashCacheAssemblyStore,
                        _compilerInput, _compilerResults, _options, _aotCompiler.IntermediateOutputFolder, _pdbCache);
                    thread.Start();
                    _compilerThreads[i] = thread;
                }
            }

            public void Start()
            {
                _thread.Start();
            }

            private void Run()
            {
                // Handles requests one at a time until CompileAndLink closes the shared queue and
                // it is drained.
                foreach (var request in _input.GetConsumingEnumerable())
                {
                    var result = Process(request);
                    _results.Add(result);
                }
            }

            /// <summary>
            /// Cuts each group into batches, sends them to this thread's compilers, and gathers
            /// modules by CPU. It then links everything, or stops early on a cache hit or the first
            /// compile failure.
            /// </summary>
            private LibraryCompilationResult Process(LibraryCompilationRequest libraryRequest)
            {
                Stopwatch totalTimer = System.Diagnostics.Stopwatch.StartNew();

                var expectedResults = new HashSet<CompilerRequest>();
                
                // in AOT it's faster to chunk into larger pieces as AotCompiler has to scan module start end, if a module
                // is chuck every method will require full scan of module which is not performant.
                var chunkSize = _options.ChunkSize;
                // Outside Windows, batches grow so that the largest group yields about ChunkSize
                // batches. With ChunkSize 8, a 200-method group gives max(25, 8) = 25 methods per
                // batch, while a 40-method group gives max(5, 8) = 8.
                if (_options.Platform != TargetPlatform.Windows)
                {
                    int maxMethods = 0;
                    foreach (var methodGroup in libraryRequest.MethodGroups)
                    {
                        if (methodGroup.Methods.Count > maxMethods)
                        {
                            maxMethods = methodGroup.Methods.Count;
                        }
                    }

                    chunkSize = Math.Max(maxMethods / chunkSize, chunkSize);
                }

                // True when one distinct link name spans all groups, so one method compiled for
                // several CPUs still counts as single. Only then do compiler threads check the
                // cache.
                var singleMethod =
                    libraryRequest.MethodGroups
                        .SelectMany(x => x.Methods.Select(y => y.LinkName))
                        .Distinct()
                        .Count() == 1;

                // Create compiler requests and track them
                int requestId = 0;
                var compilerRequests = new List<CompilerRequest>();
                var multiCpus = new List<AotModuleGroup>();
                foreach (var methodGroup in libraryRequest.MethodGroups)
                {
                    // Create batches of multiple methods to compile
                    var methodBatches = _disableChunk ? new IEnumerable<MethodReferenceWithLinkName>[]{methodGroup.Methods.ToList()} : methodGroup.Methods.Chunked(chunkSize).ToArray();

                    // With chunking disabled, a whole group forms one batch.
                    foreach (var methodBatch in methodBatches)
                    {
                        // Batches that share a target CPU share one module group. Groups for CPUs
                        // A, A and B produce two module groups.
                        var multiCpu = multiCpus.FirstOrDefault(m => m.TargetCpu == methodGroup.Options.Target);
                        if (multiCpu == null)
                        {
                            multiCpu = new AotModuleGroup(methodGroup.Options.Target);
                            multiCpus.Add(multiCpu);
                        }
                        // Create a new compiler request
                        var request = new CompilerRequest(requestId++, methodGroup, multiCpu, methodGroup.Options, singleMethod);
                        // Ids count from 0 across every batch of this library and name the
                        // intermediate object files.
                        expectedResults.Add(request);

                        foreach (var methodRef in methodBatch)
                        {
                            // Methods cross threads as encoded strings, and each compiler thread
                            // decodes them again with its own assembly loader.
                            var fullyResolved = BclApp.FullyResolve(methodRef.MethodReference);
                            var encodedMethodReference = CecilInterop.EncodeMethodToString(fullyResolved);
                            request.Methods.Add(new MethodReferenceNameWithLinkName(encodedMethodReference, methodRef.LinkName));
                        }

                        compilerRequests.Add(request);
                    }
                }

                // The CPU count is known only once every batch exists, so the flag is set on all
                // requests before any is queued.
                var isMultiCpu = multiCpus.Count > 1;
                // Process all streamed batches. Force the scheduling immediately (there are no need to put that in another thread)
                foreach (var compilerRequest in compilerRequests)
                {
                    compilerRequest.IsMultiCpu = isMultiCpu;
                    _compilerInput.Add(compilerRequest);
                }

                // Collect all results
                string moduleHash = null;
                List<NativeCompilerTimings> timings = new List<NativeCompilerTimings>();

                while (expectedResults.Count > 0)
                {
                    var r = _compilerResults.Take();
                    if (_options.LogTimings)
                    {
                        timings.Add(r.Timings);
                    }
                    expectedResults.Remove(r.Request);
                    if (r.CompilerException != null)
                    {
                        // The first failed batch ends this library at once, with a null library
                        // result carrying the exception.
                        return new LibraryCompilationResult(libraryRequest, null) {CompilerException = r.CompilerException};
                    }

                    // Only cache-checked batches report a hash. The last one received is kept as
                    // the cache location for link output.
                    if (r.ModuleHash != null)
                    {
                        // We store the modulehash
                        moduleHash = r.ModuleHash;
                    }

                    var methodGroup = r.Request.Group;
                    methodGroup.ExportedFunctions.AddRange(r.Exports);
                    // Imports are kept only when link XML output is requested, matching what the
                    // compiler threads record.
                    if (!string.IsNullOrEmpty(_options.GenerateLinkXml))
                    {
                        methodGroup.ImportedFunctions.UnionWith(r.ImportedFunctions);
                    }

                    // A cache hit copies each cached entry next to the library's object output
                    // path, taking the entry's extension. The result is returned marked as cached,
                    // so linking is skipped.
                    if (r.CacheEntries.Count > 0)
                    {
                        var cacheEntries = new List<AotLinkOutput>();
                        foreach (var cacheEntry in r.CacheEntries)
                        {
                            // If we got only one method, then we directly write it as an object 
                            var outputObjectFile = Path.ChangeExtension(_options.GetObjectOutputPath(libraryRequest.NameSuffix), cacheEntry.FileExtension);
                            cacheEntry.CopyTo(outputObjectFile);
                            cacheEntries.Add(new AotLinkOutput(cacheEntry.OutputType, outputObjectFile, cacheEntry.PathType));
                        }

                        var elapsed = totalTimer.Elapsed;
                        return new LibraryCompilationResult(libraryRequest, new BclLibraryResult(libraryRequest, cacheEntries, elapsed, TimeSpan.Zero, elapsed, true));
                    }

                    // On a normal compile, the module joins its CPU group for linking.
                    var aotModule = r.AotModule;
                    var moduleGroup = aotModule.Group;
                    moduleGroup.AotModules.Add(aotModule);
                }

                var linkDuration = totalTimer.Elapsed;

                var singleLinkTimer = System.Diagnostics.Stopwatch.StartNew();
                // Links all module groups into one output, named with this library's suffix.
                var allLinks = _aotCompiler.Link(multiCpus, libraryRequest.NameSuffix, _options, Console.Out, Console.Error);
                var elapsedSingleLink = singleLinkTimer.Elapsed;


                // Link outputs are also saved as <hash><extension> in the cache directory, which
                // is the "<hash>.*" pattern GetCacheEntries looks for next time.
                if (_options.CacheDirectory != null && moduleHash != null)
                {
                    // If the options is set to output cache entries (for runtime cache), instead of writing to the output library, we copy to the burst runtime cache
                    foreach (var objectFile in allLinks)
                    {
                        var storedFilePath = Path.Combine(_options.CacheDirectory, moduleHash + objectFile.FileExtension);
                        objectFile.CopyTo(storedFilePath);
                    }
                }

                var total = totalTimer.Elapsed;

                // Timings are only collected when LogTimings is on; otherwise the sum stays at its
                // initial values.
                NativeCompilerTimings accumulatedTimings = new NativeCompilerTimings();
                foreach(NativeCompilerTimings timing in timings)
                {
                    accumulatedTimings.ILCreateModule += timing.ILCreateModule;
                    accumulatedTimings.ILTransform += timing.ILTransform;
                    accumulatedTimings.ILAnalyzer += timing.ILAnalyzer;
                    accumulatedTimings.ILHash += timing.ILHash;
                    accumulatedTimings.IL2Module += timing.IL2Module;
                    accumulatedTimings.TargetModule += timing.TargetModule;
                    accumulatedTimings.StaticModule += timing.StaticModule;
                    accumulatedTimings.OptimizeModule += timing.OptimizeModule;
                    accumulatedTimings.CleanupModule += timing.CleanupModule;
                    accumulatedTimings.PrintBackend += timing.PrintBackend;
                    accumulatedTimings.PrintModule += timing.PrintModule;
                    accumulatedTimings.PrintModule += timing.PrintModule;
                    accumulatedTimings.VerifyModule += timing.VerifyModule;
                    accumulatedTimings.AsmDump += timing.AsmDump;
                    accumulatedTimings.ILDump += timing.ILDump;
                    accumulatedTimings.Initialize += timing.Initialize;
                }

                var lib = new BclLibraryResult(libraryRequest, allLinks, linkDuration, elapsedSingleLink, total, false, accumulatedTimings);

                return new LibraryCompilationResult(libraryRequest, lib);
            }
            
            
            /// <summary>
            /// Completing the compiler queue lets this library's compiler threads leave their loops
            /// once it is drained. The AOT compiler is then cleaned up.
            /// </summary>
            public void Dispose()
            {
                _compilerInput.CompleteAdding();
                _aotCompiler.Cleanup(_options);
            }
        }

        private sealed class CompilerThread
        {
            private readonly ExtendedCompilerBackend _sharedBackend;
            private readonly BlockingCollection<CompilerRequest> _input;
            private readonly BlockingCollection<CompilerResult> _results;
            private readonly AotCompilerOptions _options;
            private readonly string _intermediateOutputFolder;
            private readonly Thread _thread;
            private readonly zzzUnity.Burst.CodeGen.AssemblyLoader _rootAssemblyLoader;
            /// <summary>
            /// Each compiler thread has its own loader, seeded with the root loader's search
            /// directories at construction. Directories added to the root loader later are not
            /// copied.
            /// </summary>
            private readonly zzzUnity.Burst.CodeGen.AssemblyLoader _assemblyLoader;
            private readonly HashCacheAssemblyStore _hashCacheAssemblyStore;
            /// <summary>
            /// Created lazily on the first request rather than in the constructor.
            /// </summary>
            private AotCompiler _aotCompiler;

            public CompilerThread(string id, ExtendedCompilerBackend sharedBackend,
                zzzUnity.Burst.CodeGen.AssemblyLoader rootAssemblyLoader,
                HashCacheAssemblyStore hashCacheAssemblyStore,
                BlockingCollection<CompilerRequest> input, BlockingCollection<CompilerResult> results,
                AotCompilerOptions sharedOptions, string intermediateOutputFolder, PortablePdbCache pdbCacheReference)
            {
                _sharedBackend = sharedBackend;
                _input = input;
                _results = results;
                _options = sharedOptions;
                _intermediateOutputFolder = intermediateOutputFolder;
                _rootAssemblyLoader = rootAssemblyLoader;
                _assemblyLoader = new zzzUnity.Burst.CodeGen.AssemblyLoader(pdbCacheReference);
                _hashCacheAssemblyStore = hashCacheAssemblyStore;
                foreach (var searchDirectory in rootAssemblyLoader.GetSearchDirectories())
                {
                    _assemblyLoader.AddSearchDirectory(searchDirectory);
                }

                _thread = new Thread(Run)
                {
                    IsBackground = true,
                    Name = "Burst AOT Compiler Thread #" + id,
                };
            }

            public void Start()
            {
                _thread.Start();
            }

            private void Run()
            {
                // Ends when the owning LibraryThread's Dispose completes this queue and it is
                // drained.
                foreach (var request in _input.GetConsumingEnumerable())
                {
                    var result = Compile(request);

                    _results.Add(result);
                }
            }

            /// <summary>
            /// Compiles one batch. It decodes methods in its own loader, compiles under a backend
            /// lock, returns early with cache entries on a hit, and otherwise builds, converts and
            /// writes an AotModule. Exported methods are then re-resolved in the root loader, and
            /// any exception is stored in the result.
            /// </summary>
            private CompilerResult Compile(CompilerRequest request)
            {
                if (_aotCompiler is null)
                {
                    // Could happen in single library mode
                    _aotCompiler = new AotCompiler((StandardCompilerBackend)((ChainCompilerBackend)_sharedBackend).NextBackend, _options);
                }
                var result = new CompilerResult(request);
                try
                {
                    // Pass the method references
                    var methodReferences = new List<MethodReferenceWithLinkName>();
                    foreach (var methodRef in request.Methods)
                    {
                        var descInfo = CecilInterop.DecodeMethodFromString(methodRef.EncodedMethodReference);
                        // Decoding in this thread's own loader keeps Cecil objects from being
                        // shared with other compiler threads.
                        methodReferences.Add(new MethodReferenceWithLinkName(_assemblyLoader.Resolve(descInfo), methodRef.LinkName));
                    }

                    // Serializes compilations that lock the same Backend object.
                    lock (_aotCompiler.Backend) // because _aotCompiler.Compile is not thread-safe
                    {
                        // Make sure that the options are aligned
                        request.Options.UpdateObjectFormatFromPlatform();

                        // The object file is named from the intermediate folder and the request
                        // id.
                        using (var compiler = new NativeCompiler(
                                methodReferences.ToArray(),
                                request.Options,
                                AotModule.GetOutputObjectFileName(_intermediateOutputFolder, request.Id.ToString(),request.Options),
                                _hashCacheAssemblyStore,
                                _assemblyLoader,
                                _aotCompiler.Backend,
                                true
                                )
                        )
                        {
                            if ((request.Options.DumpFlags & BurstLoader.DumpFlags.IL) != 0)
                            {
                                compiler.DumpIL();
                            }

                            // Only single-method libraries with a cache directory pay for the
                            // hash.
                            if (request.CheckCache && request.Options.CacheDirectory != null)
                            {
                                var moduleHash = compiler.ComputeHash().Hash;

                                // If we are using cache, perform a first hash before linking so that we can early out if everything is already in the cache
                                result.CacheEntries.AddRange(GetCacheEntries(request.Options, moduleHash));
                                // We store the hash pre-computed so that we know where to save the results if needed
                                result.ModuleHash = moduleHash.ToString();

                                // On a hit, exports are built straight from the requested methods
                                // and the result returns with no AotModule. LibraryThread handles
                                // the cache entries before it would touch the module.
                                if (result.CacheEntries.Count > 0)
                                {
                                    // Transform to final output
                                    foreach (var method in methodReferences)
                                    {
                                        result.Exports.Add(new FunctionExport(method.LinkName, method.MethodReference));
                                    }

                                    return result;
                                }
                            }

                            var backendModule = compiler.Compile();

                            result.Exports.AddRange(compiler.ExportedFunctions);
                            if (!string.IsNullOrEmpty(_options.GenerateLinkXml))
                            {
                                result.ImportedFunctions.UnionWith(compiler.ImportedFunctions);
                            }

                            var aotModule = new AotModule(compiler.Backend, compiler.TargetMachine, backendModule.backendModule,
                                request.Options);

                            aotModule.Methods.AddRange(methodReferences);
                            aotModule.Id = request.Id.ToString();
                            aotModule.Group = request.ModuleGroup;

                            // Transform module into a multi-cpu aware (i.e turn platform dependent calls into function pointer variables)
                            aotModule.TransformSingleToMulti(request.IsMultiCpu);

                            // Serialize & deserialize the module
                            aotModule.WriteModuleToDisk(_intermediateOutputFolder);

                            aotModule.GlobalsModule = backendModule.globals;

                            result.AotModule = aotModule;

                            // Need to resolve the methods/types again because this has been linked in a different assembly, in which the type system is different
                            // as we are using NoResolve just to perform the Cecil reference comparison in Hash128AotVisitorState, we don't need to fully resolve the methods/types
                            lock (_rootAssemblyLoader)
                            {
                                // The root loader is shared by every compiler thread, so all
                                // resolution through it happens under this lock.
                                foreach (var method in result.Exports)
                                {
                                    // Make sure that we are resolving not a generic type, as resolving a method via a generic type
                                    // would use the wrong context
                                    var fullyResolved = BclApp.FullyResolve(method.Method);

                                    var descInfo = CecilInterop.DecodeMethodFromString(CecilInterop.EncodeMethodToString(fullyResolved));
                                    method.Method = _rootAssemblyLoader.Resolve(descInfo);
                                }
                            }

                            result.Timings = compiler.Timings;
                        }
                    }
                }
                catch (Exception runtimeException)
                {
                    // Failures come back as results rather than escaping, so the LibraryThread
                    // waiting on Take always receives an answer.
                    result.CompilerException = runtimeException;
                }


                return result;
            }

            /// <summary>
            /// Creates the cache folder if it is missing. It then returns every file and folder
            /// named "&lt;hash&gt;.*" as object-file entries, and an empty list means a miss. For
            /// hash H, files H.o and H.pdb give two file entries.
            /// </summary>
            private static List<AotLinkOutput> GetCacheEntries(BclOptions options, Burst.Compiler.IL.Helpers.Hash128 moduleHash)
            {
                var cacheDir = Path.Combine(Environment.CurrentDirectory, options.CacheDirectory);
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }

                var cacheEntries = new List<AotLinkOutput>();

                var hashString = moduleHash.ToString() + ".*";
                var cachedFiles = Directory.GetFiles(cacheDir, hashString);
                cacheEntries.AddRange(cachedFiles.Select(x => new AotLinkOutput(AotLinkOutputType.ObjectFile, x, AotLinkOutputPathType.File)));

                // On platforms with multiple files, we can have a folder
                var cachedFolders = Directory.GetDirectories(cacheDir, hashString);
                cacheEntries.AddRange(cachedFolders.Select(x => new AotLinkOutput(AotLinkOutputType.ObjectFile, x, AotLinkOutputPathType.Folder)));

                return cacheEntries;
            }
        }

        /// <summary>
        /// LibraryResult is null when the library failed, and CompilerException then holds the
        /// cause.
        /// </summary>
        private class LibraryCompilationResult
        {
            public LibraryCompilationResult(LibraryCompilationRequest request, BclLibraryResult libraryResult)
            {
                Request = request;
                LibraryResult = libraryResult;
            }

            public readonly LibraryCompilationRequest Request;

            public readonly BclLibraryResult LibraryResult;

            public Exception CompilerException { get; set; }
        }

        private class CompilerRequest
        {
            public CompilerRequest(int id, MethodGroup group, AotModuleGroup moduleGroup, BclOptions options, bool checkCache)
            {
                Id = id;
                Group = group;
                ModuleGroup = moduleGroup;
                Options = options;
                Methods = new List<MethodReferenceNameWithLinkName>();
                CheckCache = checkCache;
            }
            public int Id { get; }

            public List<MethodReferenceNameWithLinkName> Methods { get; }

            public MethodGroup Group { get; }

            /// <summary>
            /// Set by LibraryThread after all its requests are built, before any is queued.
            /// </summary>
            public bool IsMultiCpu { get; set; }

            public AotModuleGroup ModuleGroup { get; }

            public BclOptions Options { get; }

            /// <summary>
            /// Set to true only when the library holds a single distinct method.
            /// </summary>
            public bool CheckCache { get; }
        }

        private class CompilerResult
        {
            public CompilerResult(CompilerRequest request)
            {
                Request = request;
                Exports = new List<FunctionExport>();
                ImportedFunctions = new HashSet<FunctionImport>();
                CacheEntries = new List<AotLinkOutput>();
            }

            public readonly CompilerRequest Request;

            /// <summary>
            /// Stays null when the batch was served from cache or compilation failed.
            /// </summary>
            public AotModule AotModule { get; set; }

            public readonly List<FunctionExport> Exports;

            public readonly HashSet<FunctionImport> ImportedFunctions;

            public Exception CompilerException { get; set; }

            /// <summary>
            /// List of cache entries (when a batch of methods are cached, otherwise it is empty)
            /// </summary>
            public List<AotLinkOutput> CacheEntries { get; }

            /// <summary>
            /// The module hash (only non-null in case of multiple methods)
            /// </summary>
            public string ModuleHash { get; set; }

            public NativeCompilerTimings Timings { get; set; }
        }

        /// <summary>
        /// Plain-string form of a method that can be passed from a LibraryThread to a compiler
        /// thread.
        /// </summary>
        private readonly struct MethodReferenceNameWithLinkName
        {
            public MethodReferenceNameWithLinkName(string encodedMethodReference, string linkName)
            {
                EncodedMethodReference = encodedMethodReference;
                LinkName = linkName;
            }

            public readonly string EncodedMethodReference;

            public readonly string LinkName;

            public override string ToString()
            {
                return $"EncodedMethodReference: {EncodedMethodReference}, LinkName: {LinkName}";
            }
        }

        /// <summary>
        /// NameSuffix is null for the single or group-based library, or an underscore plus a link
        /// name in per-job mode. It picks the object output path and the link output name.
        /// </summary>
        public sealed class LibraryCompilationRequest
        {
            public readonly string NameSuffix;
            public readonly List<MethodGroup> MethodGroups;

            public LibraryCompilationRequest(string nameSuffix = null)
            {
                NameSuffix = nameSuffix;
                MethodGroups = new List<MethodGroup>();
            }
        }
    }
}
