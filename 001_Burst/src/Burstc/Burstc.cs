/*
 * Parses command-line options, checks the CPU target for player compilations, runs one compilation
 * through an in-process compiler server and turns the outcome into the process exit code. Start
 * builds the options and then calls CompileAndLink and Exit in that order, because Exit reads the
 * Successful and Crashed flags that CompileAndLink sets. CompileAndLink sends a single request,
 * reads the streamed messages on a Task.Run task, and collects library results and job crashes
 * into Results and Crashes, both guarded by a lock on Results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Server;
using Mono.Options;
using Grpc.Core;
using System.Threading.Tasks;

namespace Burst.Burstc
{
    /// <summary>
    /// This tool compiles assemblies into native code using LLVM.
    /// </summary>
    public class BurstcApp
    {
        /// <summary>
        /// Parsed in Start; CompileAndLink may overwrite its BackendName before the options are
        /// serialized into the request.
        /// </summary>
        readonly BurstcOptions _options;

        /// <summary>
        /// Set to true at the start of CompileAndLink and cleared by any library result that
        /// reports failure; nothing sets it back to true.
        /// </summary>
        public bool Successful { get; private set; }

        /// <summary>
        /// Set by the JobCrashed handler or by any exception escaping compilation; Exit checks it
        /// before Successful.
        /// </summary>
        public bool Crashed { get; private set; }

        /// <summary>
        /// Option errors are printed and end the process with exit code 1; other exceptions are not
        /// caught here.
        /// </summary>
        public static void Start(string[] args)
        {
            try
            {
                var options = new BurstcOptions();
                options.Configure(args);

                // Player compilations need an explicit CPU target: an empty target list, or one
                // containing Auto, is an option error and leads to exit code 1.
                if (options.CompilationId.IsPlayerCompilationId)
                {
                    if (options.Targets.Count == 0 || options.Targets.Contains(Backend.TargetCpu.Auto))
                    {
                       throw new OptionException("Default --target=auto is not supported. You must specify a valid CPU target", "--target");
                    }
                }

                // When this environment variable holds any non-empty value, a missing LLVM SDK
                // ends the process with exit code 0 instead of failing the build.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BURST_SILENT_FAIL_IF_SDK_MISSING")))
                {
                    try
                    {
                        Compiler.IL.Aot.AotNativeLink.DetermineLLVMBackend(options);
                    }
                    catch (Compiler.IL.Aot.AotLinkerException)
                    {
                        // llvm SDK not available
                        Environment.Exit(0);
                    }
                }
                var burstc = new BurstcApp(options);
                burstc.CompileAndLink();
                // Exit terminates the process, so nothing after it runs.
                burstc.Exit();
            }
            catch (OptionException ex)
            {
                Console.WriteLine(ex);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Each library result in the order it arrived, cleared at the start of CompileAndLink; the
        /// list also serves as the lock object shared with the crash handler.
        /// </summary>
        public readonly List<CompilationMessage.Types.LibraryCompiledMessage> Results = new List<CompilationMessage.Types.LibraryCompiledMessage>();
        /// <summary>
        /// Filled by the server's JobCrashed event; CompileAndLink does not clear it.
        /// </summary>
        public readonly List<JobCrashEventArgs> Crashes = new List<JobCrashEventArgs>();

        public BurstcApp(BurstcOptions options)
        {
            _options = options;
        }

        public void Exit()
        {
            if (!Crashed && Successful)
                Console.WriteLine("Done");
            // A crash gives -1, a failed library gives 1, anything else gives 0; for example
            // Crashed false with Successful false exits with 1.
            Environment.Exit(Crashed ? -1 : (!Successful ? 1 : 0));
        }

        public void CompileAndLink()
        {
            var st = Stopwatch.StartNew();
            Results.Clear();
            Successful = true;
            CompilerServer server = null;

            try
            {
                // Both no-cache and clear-cache delete the cache directory recursively; any
                // failure, such as a missing directory, is ignored.
                if (_options.ClearCache || _options.NoCache)
                {
                    // Delete the cache
                    try
                    {
                        Directory.Delete(_options.CacheDirectory, true);
                    }
                    catch (Exception)
                    {
                    }
                }

                var debugLoggingMode = _options.EnableDebugLogging ? CompilerServerDebugLoggingMode.Detailed : CompilerServerDebugLoggingMode.None;
                // A null thread count is passed to the server as 0.
                var options = new CompilerServerInitializationOptions(_options.Threads ?? 0, _options.CacheDirectory, debugLoggingMode);

                server = new CompilerServer(options);
                // no-cache also turns off caching for this run, not just the initial delete.
                server.DisableCaching = _options.NoCache;

                using (var resetEvent = new ManualResetEventSlim())
                {
                    // Attached before Compile starts, so crashes raised during compilation reach
                    // Crashes.
                    server.JobCrashed += (a, result) =>
                    {
                        lock (Results)
                        {
                            Crashed = true;
                            Crashes.Add(result);
                        }
                    };

                    // The backend is only detected when linking; a non-empty result that differs
                    // from the configured name replaces it before the options are serialized
                    // below, so the server sees the override.
                    if (!_options.NoLink)
                    {
                        string newBackend = Compiler.IL.Aot.AotNativeLink.DetermineLLVMBackend(_options);

                        if (!String.IsNullOrEmpty(newBackend) && newBackend != _options.BackendName)
                        {
                            _options.BackendName = newBackend;
                            Console.WriteLine("Overriding backend due to platform constraints : '" + _options.BackendName + "'");
                        }
                    }

                    // The whole option set travels to the server as a single serialized string.
                    var request = new CompilationRequest()
                    {
                        Options = _options.ToCompilerServerOptions().ToTransferrableString()
                    };

                    var compileTask = Task.Run(async () =>
                    {
                        try
                        {
                            var responseStream = new InProcessServerStreamWriter<CompilationMessage>();
                            // The continuation completes the stream whether the call succeeded or
                            // faulted, so the read loop below ends; GetResult then rethrows any
                            // fault of the call into the continuation task.
                            var serverCallTask = server.Compile(request, responseStream, System.Threading.CancellationToken.None).ContinueWith((t) =>
                            {
                                responseStream.Complete();
                                t.GetAwaiter().GetResult();
                            });

                            await foreach (var message in responseStream.ReadAllAsync())
                            {
                                switch (message.MessageCase)
                                {
                                    // Heartbeats carry nothing to act on.
                                    case CompilationMessage.MessageOneofCase.Heartbeat:
                                        break;
                                    case CompilationMessage.MessageOneofCase.EntryPointsFound:
                                        EntryPointsFound(message.EntryPointsFound);
                                        break;
                                    case CompilationMessage.MessageOneofCase.LibraryCompiled:
                                        OnCompilationResult(message.LibraryCompiled);
                                        break;
                                    // An empty or unknown message case faults the task, and the
                                    // outer catch reports it as an internal error.
                                    case CompilationMessage.MessageOneofCase.None:
                                    default:
                                        throw new InvalidOperationException();
                                }
                            }

                            // Awaited so that a fault in the server call reaches the task; the
                            // continuation above passes its outcome on.
                            await serverCallTask;
                        }
                        finally
                        {
                            // Set in finally so the Wait below returns even when reading or the
                            // server call throws.
                            resetEvent.Set();
                        }
                    });

                    // Exceptions thrown inside the task are rethrown here once the event is set,
                    // so the catch below reports them.
                    resetEvent.Wait();
                    compileTask.GetAwaiter().GetResult();

                    // Printed only after compilation has finished, so every crash reported during
                    // the run is listed.
                    foreach (var crash in Crashes)
                    {
                        Console.WriteLine($"Job '{crash.JobName}' crashed with:\n{crash.Exception}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here makes Exit return -1.
                Console.WriteLine($"Internal burstc error:\n{ex}");
                Crashed = true;
            }
            finally
            {
                // Runs even on failure; the server is still null if setup threw before it was
                // created.
                server?.Shutdown().Wait();
                if (_options.LogTimings)
                {
                    Console.WriteLine($"Total end-to-end time: {st.ElapsedMilliseconds,7:0}ms");
                }
            }

            // Runs on the reading task for each LibraryCompiled message.
            void OnCompilationResult(CompilationMessage.Types.LibraryCompiledMessage result)
            {
                // A single failing library is enough for exit code 1; later successful results do
                // not undo it.
                if (!result.Successful)
                {
                    Successful = false;
                }

                // Output the messages
                foreach (var message in result.Messages)
                {
                    Console.WriteLine($"{message.Type}: {message.Message}");
                }

                foreach (var disasm in result.Disassembly)
                {
                    Console.WriteLine("------- " + disasm.DumpFlag + "\n" + disasm.Text);
                }

                if (_options.LogTimings)
                {
                    Console.WriteLine(result.Stats);
                }

                // Same lock as the crash handler, which also writes under Results.
                lock (Results)
                {
                    Results.Add(result);
                }
            }
        }

        /// <summary>
        /// Only reports how many library requests the server will handle.
        /// </summary>
        static void EntryPointsFound(CompilationMessage.Types.EntryPointsFoundMessage result)
        {
            Console.WriteLine($"Starting {result.NumLibraryCompilationRequests} library requests");
        }
    }

    public class JobCrashException : Exception
    {
        private JobCrashEventArgs _args;

        internal JobCrashException(JobCrashEventArgs args)
        {
            _args = args;
        }

        /// <summary>
        /// Built on demand from the stored crash arguments: the job name followed by its exception.
        /// </summary>
        public override string Message => $"Job '{_args.JobName}' failed with:\n{_args.Exception}";
    }
}
