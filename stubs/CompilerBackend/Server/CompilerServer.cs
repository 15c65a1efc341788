// Stand-in for the in-process compile server and its gRPC-shaped messages. For each root assembly of the request it
// compiles the static methods marked [BurstCompile] into one library, through the stand-in compiler and linker,
// and streams the entry points found and each library's result. A root assembly that cannot be found fails its
// library; any other error is reported as a crash of that job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Burst.Backend;
using Burst.Compiler.IL.Aot;
using Burst.Compiler.IL.DebugInfo;
using Burst.Compiler.IL.Helpers;
using Burst.Compiler.IL.Support;
using Grpc.Core;
using Mono.Cecil;
using zzzUnity.Burst.CodeGen;

namespace Burst.Compiler.IL.Server
{
    /// <summary>
    /// Compile runs on a thread-pool task. It rebuilds the options from the request string and
    /// makes one loader over the request's assembly folders. It first streams the count of root
    /// assemblies, then compiles them one at a time, checking cancellation before each and writing
    /// a result message for each, failed or not. A library is one native module that holds every
    /// static, non-generic method whose attribute type name matches, each linked under a name made
    /// from the hash of its encoded signature. Cleanup runs even when compiling or linking throws.
    /// CompilationMessage holds one payload whose case follows the last property set, and null
    /// resets it to None. The in-process writer queues messages until Complete lets the reader
    /// finish.
    /// </summary>
    public enum CompilerServerDebugLoggingMode
    {
        None,
        Detailed,
    }

    public sealed class CompilerServerInitializationOptions
    {
        public CompilerServerInitializationOptions(int threads, string cacheDirectory, CompilerServerDebugLoggingMode debugLoggingMode)
        {
            Threads = threads;
            CacheDirectory = cacheDirectory;
            DebugLoggingMode = debugLoggingMode;
        }

        public int Threads { get; }
        public string CacheDirectory { get; }
        public CompilerServerDebugLoggingMode DebugLoggingMode { get; }
    }

    public sealed class JobCrashEventArgs : EventArgs
    {
        public JobCrashEventArgs(string jobName, Exception exception)
        {
            JobName = jobName;
            Exception = exception;
        }

        public string JobName { get; }
        public Exception Exception { get; }
    }

    public sealed class CompilerServer
    {
        readonly CompilerServerInitializationOptions _initializationOptions;

        public CompilerServer(CompilerServerInitializationOptions options)
        {
            _initializationOptions = options;
        }

        public bool DisableCaching { get; set; }

        public event EventHandler<JobCrashEventArgs> JobCrashed;

        public Task Compile(CompilationRequest request, IServerStreamWriter<CompilationMessage> responseStream, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                var options = CompilerServerOptions.FromTransferrableString(request.Options);
                options.UpdateObjectFormatFromPlatform();
                var loader = new AssemblyLoader(new PortablePdbCache(null));
                foreach (var folder in options.AssemblyFolders)
                {
                    loader.AddSearchDirectory(folder);
                }

                await responseStream.WriteAsync(new CompilationMessage { EntryPointsFound = new CompilationMessage.Types.EntryPointsFoundMessage { NumLibraryCompilationRequests = options.RootAssemblies.Count } });
                foreach (var rootAssembly in options.RootAssemblies)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var result = new CompilationMessage.Types.LibraryCompiledMessage();
                    try
                    {
                        result.Successful = true;
                        var outputs = CompileLibrary(loader, options, rootAssembly, out var count);
                        result.Messages.Add(new CompilationMessage.Types.LogMessage(LogMessageType.Info, $"Compiled {count} methods of {rootAssembly}: {string.Join(", ", outputs.Select(o => o.Path))}"));
                    }
                    catch (AssemblyResolutionException ex)
                    {
                        result.Successful = false;
                        result.Messages.Add(new CompilationMessage.Types.LogMessage(LogMessageType.Error, ex.Message));
                    }
                    catch (Exception ex)
                    {
                        result.Successful = false;
                        result.Messages.Add(new CompilationMessage.Types.LogMessage(LogMessageType.Error, ex.Message));
                        JobCrashed?.Invoke(this, new JobCrashEventArgs(rootAssembly, ex));
                    }
                    await responseStream.WriteAsync(new CompilationMessage { LibraryCompiled = result });
                }
            });
        }

        static List<AotLinkOutput> CompileLibrary(AssemblyLoader loader, CompilerServerOptions options, string rootAssembly, out int count)
        {
            var assembly = loader.Resolve(new AssemblyNameReference(rootAssembly, null));
            var methods = assembly.MainModule.GetTypes().SelectMany(t => t.Methods)
                .Where(m => m.IsStatic && !m.HasGenericParameters && m.CustomAttributes.Any(a => a.AttributeType.FullName == "Unity.Burst.BurstCompileAttribute"))
                .Select(m =>
                {
                    var hash = new Hash128Builder();
                    hash.Write(CecilInterop.EncodeMethodToString(m));
                    return new MethodReferenceWithLinkName(m, "burst_" + hash.Build());
                })
                .ToArray();
            count = methods.Length;

            var aotCompiler = new AotCompiler(StandardCompilerBackend.GetSingleton(options.BackendName), options);
            try
            {
                var group = new AotModuleGroup(options.Target);
                using (var compiler = new NativeCompiler(methods, options, AotModule.GetOutputObjectFileName(aotCompiler.IntermediateOutputFolder, "0", options), null, loader, aotCompiler.Backend, true))
                {
                    var module = new AotModule(compiler.Backend, compiler.TargetMachine, compiler.Compile().backendModule, options) { Id = "0", Group = group };
                    module.Methods.AddRange(methods);
                    module.WriteModuleToDisk(aotCompiler.IntermediateOutputFolder);
                    group.AotModules.Add(module);
                }
                return aotCompiler.Link(new List<AotModuleGroup> { group }, "_" + rootAssembly, options, Console.Out, Console.Error);
            }
            finally
            {
                aotCompiler.Cleanup(options);
            }
        }

        public Task Shutdown() => Task.FromResult(0);
    }

    public sealed class CompilationRequest
    {
        public string Options { get; set; }
    }

    public sealed class CompilationMessage
    {
        public enum MessageOneofCase
        {
            None,
            Heartbeat,
            EntryPointsFound,
            LibraryCompiled,
        }

        object _message;

        public MessageOneofCase MessageCase { get; private set; }

        public Types.EntryPointsFoundMessage EntryPointsFound
        {
            get => _message as Types.EntryPointsFoundMessage;
            set => Set(value, MessageOneofCase.EntryPointsFound);
        }

        public Types.LibraryCompiledMessage LibraryCompiled
        {
            get => _message as Types.LibraryCompiledMessage;
            set => Set(value, MessageOneofCase.LibraryCompiled);
        }

        void Set(object message, MessageOneofCase messageCase)
        {
            _message = message;
            MessageCase = message == null ? MessageOneofCase.None : messageCase;
        }

        public static class Types
        {
            public sealed class EntryPointsFoundMessage
            {
                public int NumLibraryCompilationRequests { get; set; }
            }

            public sealed class LibraryCompiledMessage
            {
                public bool Successful { get; set; }
                public readonly List<LogMessage> Messages = new List<LogMessage>();
                public readonly List<DisassemblyMessage> Disassembly = new List<DisassemblyMessage>();
                public string Stats { get; set; }
            }

            public sealed class LogMessage
            {
                public LogMessage(LogMessageType type, string message)
                {
                    Type = type;
                    Message = message;
                }

                public LogMessageType Type { get; }
                public string Message { get; }
            }

            public sealed class DisassemblyMessage
            {
                public string DumpFlag { get; set; }
                public string Text { get; set; }
            }
        }
    }

    /// <summary>A response stream read in the same process: writes are queued until <see cref="Complete"/>.</summary>
    public sealed class InProcessServerStreamWriter<T> : IServerStreamWriter<T>
    {
        readonly System.Collections.Concurrent.BlockingCollection<T> _queue = new System.Collections.Concurrent.BlockingCollection<T>();

        public WriteOptions WriteOptions { get; set; }

        public Task WriteAsync(T message)
        {
            _queue.Add(message);
            return Task.FromResult(0);
        }

        public void Complete()
        {
            _queue.CompleteAdding();
        }

        public async IAsyncEnumerable<T> ReadAllAsync()
        {
            while (true)
            {
                var (taken, item) = await Task.Run(() => (_queue.TryTake(out var next, Timeout.Infinite), next));
                if (!taken)
                {
                    yield break;
                }
                yield return item;
            }
        }
    }
}
