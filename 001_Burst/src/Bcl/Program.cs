/*
 * Runs the bcl command-line compiler. If the first argument is the burstc switch, control passes
 * to burstc mode instead. Otherwise Main parses the options and rejects invalid combinations. It
 * then sets object and debug formats from the platform, and either validates the external
 * tool-chain and exits or runs BuildTheThing, once extra when a warmup is requested. BuildTheThing
 * creates a BclApp, collects method groups, compiles and links them, patches assemblies, then
 * writes a summary, a text listing of exported methods and, if asked, a link.xml. Compiler
 * diagnostics go through a queue that one background task prints until the printer is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Burst.Backend;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Aot;
using Burst.Compiler.IL.Helpers;
using Mono.Options;
using Mono.Cecil;
using Unity.Burst;

namespace Burst.Bcl
{
    class Program
    {
        /// <summary>
        /// The three invocation forms are followed by the descriptions of every option registered
        /// on the set, so options added in ConfigureOption show up here without changes to this
        /// method.
        /// </summary>
        static void PrintUsage(OptionSet optionSet)
        {
            Console.WriteLine("Usage: bcl.exe [options]");
            Console.WriteLine("       bcl.exe --platform=<platform> --assembly=<PathToAssembly.dll_or_exe> --type=<TypeName>");
            Console.WriteLine("       bcl.exe --platform=<platform> --assembly-folder=<path1;path2> --method=<FullMethodName[--MethodHash];method2>");
            Console.WriteLine("       bcl.exe --validate-external-tool-chain --platform=<platform>");
            optionSet.WriteOptionDescriptions(Console.Out);
        }

        static void Main(string[] args)
        {
            // The burstc switch counts only as the very first argument; the remaining arguments
            // are passed on without it, and no bcl option parsing happens.
            if (args.Length > 0 && args[0] == Burstc.BurstcOptions.BurstcSwitch)
            {
                Burstc.BurstcApp.Start(args.Skip(1).ToArray());
                return;
            }

            var originalColor = Console.ForegroundColor;
            // Each logged phase restarts this clock, so every printed value is the time of that
            // phase alone, not a running total.
            var timingClock = Stopwatch.StartNew();
            // Target Auto is only a starting value; the check below rejects Auto if it is still
            // among the targets after parsing, so the command line must name a real CPU.
            var options = new BclOptions
            {
                Target = TargetCpu.Auto,
                FloatPrecision = FloatPrecision.Standard,
                DynamicDump = (flags, s) => { Console.WriteLine($"------- {flags}\n{s}"); },
            };
            bool showHelp = false;
            var optionSet = new OptionSet();
            options.ConfigureOption(optionSet);

            // showHelp is set whenever --help appears, because Mono.Options passes a non-null
            // value for a present flag.
            optionSet.Add("help", "Show Help", (help) => showHelp = help != null);
            // Any exception from parsing or from the checks below prints the message in red plus
            // usage and exits with -1; help is checked only afterwards, so an invalid option set
            // fails even with --help.
            try
            {
                // Configure command line options
                options.Configure(args, optionSet);

                if (options.LogTimings)
                {
                    Console.WriteLine($"Options processed in:           {timingClock.ElapsedMilliseconds,7:0}ms");
                    timingClock = Stopwatch.StartNew();
                }

                // For example, no --target at all gives Count 0 and fails, and --target=auto
                // alongside a real CPU also fails.
                if (options.Targets.Count == 0 || options.Targets.Contains(TargetCpu.Auto))
                {
                    throw new OptionException($"Default --target=auto is not supported. You must specify a valid CPU target", "--target");
                }

                // LibraryPerJob emits one library per root assembly, so root assemblies are
                // required and their references may not be folded in, as the output mode's own
                // rule states.
                if (options.OutputMode == BclOutputMode.LibraryPerJob)
                {
                    if (options.RootAssemblies.Count == 0)
                    {
                        throw new OptionException($"If --output-mode=LibraryPerJob then you must set --root-assembly", "--root-assembly");
                    }

                    if (options.IncludeRootAssemblyReferences)
                    {
                        throw new OptionException($"If --output-mode=LibraryPerJob then you must set --include-root-assembly-references=false", "--include-root-assembly-references");
                    }
                }

                // A cache directory needs exactly one target and per-job libraries; for example,
                // two --target values with --cache-directory are rejected.
                if (options.CacheDirectory != null)
                {
                    if (options.Targets.Count > 1)
                    {
                        throw new OptionException($"If --cache-directory is set then you must only set one --target", "--target");
                    }

                    if (options.OutputMode != BclOutputMode.LibraryPerJob)
                    {
                        throw new OptionException($"If --cache-directory is set then you must set --output-mode=LibraryPerJob", "--output-mode");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteColor(ConsoleColor.Red, () => Console.WriteLine(ex.Message));
                PrintUsage(optionSet);
                Environment.Exit(-1);
            }

            if (showHelp)
            {
                PrintUsage(optionSet);
                Environment.Exit(0);
            }

            // Always disable the warning for BURST1370
            options.DisableWarnings.Add((DiagnosticId)1370);

            // Detect platform format and debug info format from the platform
            options.UpdateObjectFormatFromPlatform();
            options.UpdateDebugInfoFromPlatform();

            if (options.LogTimings)
            {
                Console.WriteLine($"UpdateObjectFormatFromPlatform: {timingClock.ElapsedMilliseconds,7:0}ms");
                timingClock = Stopwatch.StartNew();
            }

            // Check external tool-chain
            if (options.ValidateExternalToolChain)
            {
                // Validation needs only the options; it never builds, exiting 0 on success or 1
                // with the message in red on failure.
                var app = new BclApp(options);
                try
                {
                    app.ValidateExternalToolChain();
                }
                catch (Exception ex)
                {
                    WriteColor(ConsoleColor.Red, () => Console.WriteLine(ex.Message));
                    Environment.Exit(1);
                }
                Environment.Exit(0);
            }

            // Push any group options
            if (options.Groups.Count > 0)
            {
                options.PushGroup();
            }

            try
            {
                // Because the using sits inside the try, Dispose runs before any catch below
                // prints, so queued diagnostics appear ahead of the final error message.
                using (var diagnosticListener = DiagnosticPrinterTask.Create())
                {
                    // Binding Add from the struct copies it, but the copy holds the same queue
                    // reference, so every message reaches the single background printer.
                    options.DynamicDiagnostic = diagnosticListener.Add;

                    // The warmup pass runs with timing logs off; Warmup is cleared afterwards so
                    // that only the second pass prints the summary and writes the dump files.
                    if (options.Warmup)
                    {
                        var logTimings = options.LogTimings;
                        options.LogTimings = false;
                        BuildTheThing(options, ref timingClock);
                        options.LogTimings = logTimings;
                        options.Warmup = false;
                        timingClock.Reset();
                    }

                    BuildTheThing(options, ref timingClock);
                }
            }
            catch (AotLinkerException lex)
            {
                WriteColor(ConsoleColor.Red, () => Console.WriteLine(lex.Message));
                Environment.Exit(1);
            }
            catch (CompilerAbortException)
            {
                // A compiler abort exception has been already handled by the compiler
                // and reported as an error.
                // Exit the process with an error
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                string message = null;
                string exceptionAsString = null;
                // A BclAppException shows its own message plus any inner exception on stderr;
                // anything else gets a generic prefix and the full exception text.
                if (ex is BclAppException)
                {
                    message = ex.Message;
                    exceptionAsString = ex.InnerException?.ToString();
                }
                else
                {
                    message = "An unexpected exception occurred: ";
                    exceptionAsString = ex.ToString();
                }

                WriteColor(ConsoleColor.Red, () => Console.WriteLine(message));
                if (exceptionAsString != null)
                    Console.Error.WriteLine(exceptionAsString);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Builds one complete pass, using individualTimer for per-phase times and its own clock
        /// for the total, and updates options.BackendName when the platform requires a different
        /// backend.
        /// </summary>
        static void BuildTheThing(BclOptions options, ref Stopwatch individualTimer)
        {
            var clock = Stopwatch.StartNew();
            var app = new BclApp(options);

            if (options.LogTimings)
            {
                Console.WriteLine($"new BclApp:                     {individualTimer.ElapsedMilliseconds,7:0}ms");
                individualTimer.Restart();
            }

            // The backend is checked only when linking; if the platform advises a non-empty
            // backend that differs from the current one, a new BclApp is built, because the first
            // one was created with the old backend name.
            if (!options.NoLink)
            {
                var backendAdviseString = app.DetermineLLVMBackend();
                if (!string.IsNullOrEmpty(backendAdviseString) && backendAdviseString != options.BackendName)
                {
                    options.BackendName = backendAdviseString;
                    WriteColor(ConsoleColor.Green,
                        () => Console.WriteLine("Overriding backend due to platform constraints : '" +
                                                options.BackendName + "'"));
                    app = new BclApp(options);
                }
            }

            if (options.LogTimings)
            {
                Console.WriteLine($"Backend Reload:                 {individualTimer.ElapsedMilliseconds,7:0}ms");
                individualTimer.Restart();
            }

            var allMethodsToCompile = new List<BclApp.MethodGroup>();
            // The per-library list is kept for compiling and for the text dump, while the
            // flattened list of all method groups is used later for patching.
            var libraryListToCompile = app.GetMethodsToCompile();
            foreach (var libraryToCompile in libraryListToCompile)
            {
                allMethodsToCompile.AddRange(libraryToCompile.MethodGroups);
            }
           
            // Listing mode prints one "module, encoded method" line per method and returns before
            // compiling; the module comes from the type reference when one is set, otherwise from
            // the resolved method.
            if (options.OnlyListMethods)
            {
                foreach (var library in libraryListToCompile)
                {
                    foreach (var MethodGroup in library.MethodGroups)
                    {
                        foreach (var method in MethodGroup.Methods)
                        {
                            var methodReference = BclApp.FullyResolve(method.MethodReference);
                            if (method.TypeReference != null)
                            {
                                Console.WriteLine($"{method.TypeReference.Module.Name}, {CecilInterop.EncodeMethodToString(methodReference)}");
                            }
                            else
                            {
                                Console.WriteLine($"{methodReference.Module.Name}, {CecilInterop.EncodeMethodToString(methodReference)}");
                            }
                        }
                    }
                }
                return;
            }

            if (options.LogTimings)
            {
                Console.WriteLine($"Methods to compile:             {individualTimer.ElapsedMilliseconds,7:0}ms");
                individualTimer.Restart();
            }

            // Perform compiler and link
            var result = app.CompileAndLink(libraryListToCompile);

            if (options.LogTimings)
            {
                Console.WriteLine($"Compile and Link:               {individualTimer.ElapsedMilliseconds,7:0}ms");
                individualTimer.Restart();
            }

            // Patch assemblies
            app.ProducePatchedAssemblies(allMethodsToCompile);

            if (options.LogTimings)
            {
                Console.WriteLine($"Patched Assemblies:             {individualTimer.ElapsedMilliseconds,7:0}ms");
                Console.WriteLine($"Total:                          {clock.ElapsedMilliseconds,7:0}ms");
                Console.WriteLine();
            }

            // With no libraries the process exits with 0 here; this happens in the warmup pass
            // too, so the main pass is not reached in that case.
            if (result.LibraryResults.Count == 0)
            {
                WriteColor(ConsoleColor.Green, () => Console.WriteLine("No libraries compiled."));
                Environment.Exit(0);
                return;
            }

            if (!options.Warmup)
            {
                var numLibraries = result.LibraryResults.Count;
                // Methods are counted from every group of every result, cached ones included; for
                // example, libraries with groups of 3 and of 2 plus 1 methods give 6.
                var numMethodsCompiled = result.LibraryResults.Sum(x => x.LibraryCompilationRequest.MethodGroups.Sum(y => y.Methods.Count));
                var numFromCache = result.LibraryResults.Count(x => x.FromCache);

                WriteColor(ConsoleColor.Green,
                    () =>
                    {
                        // For example, one library prints "Compiled 1 library" and three print
                        // "Compiled 3 libraries".
                        Console.Write($"Compiled {numLibraries} {(numLibraries > 1 ? "libraries" : "library")}");
                        if (numFromCache > 0)
                        {
                            Console.Write($" ({numFromCache} from cache)");
                        }
                        Console.Write($", containing {numMethodsCompiled} methods, in {clock.ElapsedMilliseconds}ms using {result.UsedThreads} threads");
                        if (numLibraries == 1)
                        {
                            Console.Write($": " + string.Join(",", result.LibraryResults[0].Outputs.Select(x => x.Path)));
                        }
                        Console.WriteLine();
                    });

                if (numLibraries == 1 && options.LogTimings)
                {
                    WriteColor(ConsoleColor.Yellow,
                        () =>
                        {
                            Console.WriteLine(result.LibraryResults[0].GetFormattedTimings() ?? "");
                        });
                }

                // The listing is written next to the object output, e.g. lib.o gives lib.txt. Each
                // library gets a header of the file name plus its NameSuffix, then the group
                // options and one --method=<encoded>--<linkName> line per exported function, the
                // same form the --method usage line accepts.
                using (var dump = new StreamWriter(Path.ChangeExtension(options.GetObjectOutputPath(), ".txt")))
                {
                    foreach (var library in libraryListToCompile)
                    {
                        dump.WriteLine("Library: " + Path.GetFileNameWithoutExtension(options.GetObjectOutputPath()) + library.NameSuffix );

                        foreach (var methodGroup in library.MethodGroups)
                        {
                            methodGroup.Options.DumpTo(dump);

                            foreach (var method in methodGroup.ExportedFunctions)
                            {
                                var methodWithGenericsResolved = BclApp.FullyResolve(method.Method);
                                dump.WriteLine("--method=" + CecilInterop.EncodeMethodToString(methodWithGenericsResolved) + "--" + method.LinkName);
                                if (options.Verbose)
                                {
                                    Console.Write("Method: ");
                                    WriteColor(ConsoleColor.Yellow, () => Console.Write($"{methodWithGenericsResolved}"));
                                    Console.Write(" Fullname: ");
                                    WriteColor(ConsoleColor.Blue, () => Console.Write(CecilInterop.EncodeMethodToString(methodWithGenericsResolved) ?? ""));
                                    Console.Write("--");
                                    WriteColor(ConsoleColor.Cyan, () => Console.Write(method.LinkName ?? ""));
                                    Console.WriteLine();
                                }
                            }
                        }

                        dump.WriteLine();
                    }
                }

                if (!string.IsNullOrEmpty(options.GenerateLinkXml))
                {
                    // The set keeps each import once even when several groups import the same
                    // function.
                    var externalGroupedByAssemby = new HashSet<FunctionImport>();
                    foreach (var library in libraryListToCompile)
                    {
                        foreach (var methodGroup in library.MethodGroups)
                        {
                            externalGroupedByAssemby.UnionWith(methodGroup.ImportedFunctions);
                        }
                    }

                    // Used to write Link.xml
                    using (var dump = new StreamWriter(options.GenerateLinkXml))
                    {
                        dump.WriteLine("<linker>");
                        string previousAssembly = "";
                        // Sorting by assembly name groups imports, so each assembly element is
                        // opened once; an empty previousAssembly means none is open yet. For
                        // imports from A, A and B this writes A with two types, closes it, then
                        // opens B.
                        foreach (var method in externalGroupedByAssemby.OrderBy(a => a.AssemblyName))
                        {
                            if (previousAssembly != method.AssemblyName)
                            {
                                if (previousAssembly != "")
                                {
                                    dump.WriteLine(" </assembly>");
                                }

                                dump.WriteLine(" <assembly fullname=\"" + method.AssemblyName + "\">");
                                previousAssembly = method.AssemblyName;
                            }
                            // Cecil separates nested types with '/', which becomes '.' here; XText
                            // escapes characters that are special in XML inside the attribute
                            // value.
                            dump.WriteLine($"  <type fullname=\"{new XText(method.FullTypePath.Replace('/', '.'))}\">");
                            dump.WriteLine("   <method name=\"" + method.MethodName + "\"/>");
                            dump.WriteLine("  </type>");
                        }

                        // The last assembly element is closed only if at least one was opened, so
                        // an empty import set writes just <linker></linker>.
                        if (externalGroupedByAssemby.Count > 0)
                        {
                            dump.WriteLine(" </assembly>");
                        }
                        dump.WriteLine("</linker>");
                    }
                }
            }
        }

        /// <summary>
        /// The previous color is restored in finally, so a throwing write still leaves the console
        /// color unchanged.
        /// </summary>
        static void WriteColor(ConsoleColor color, Action write)
        {
            var original = Console.ForegroundColor;
            Console.ForegroundColor = color;
            try
            {
                write();
            }
            finally
            {
                Console.ForegroundColor = original;
            }
        }

        /// <summary>
        /// Owns a queue of diagnostics and the single task that prints them in arrival order;
        /// Create starts the task, Add enqueues, and Dispose stops and drains it.
        /// </summary>
        struct DiagnosticPrinterTask : IDisposable
        {
            private readonly BlockingCollection<DiagnosticMessage> _backgroundTaskDiagnosticQueue;
            private readonly CancellationTokenSource _backgroundTaskCancellationTokenSource;
            private readonly Task _task;

            private DiagnosticPrinterTask(BlockingCollection<DiagnosticMessage> backgroundTaskDiagnosticQueue, CancellationTokenSource backgroundTaskCancellationTokenSource, Task task)
            {
                _backgroundTaskDiagnosticQueue = backgroundTaskDiagnosticQueue;
                _backgroundTaskCancellationTokenSource = backgroundTaskCancellationTokenSource;
                _task = task;
            }

            public static DiagnosticPrinterTask Create()
            {
                var backgroundTaskDiagnosticQueue = new BlockingCollection<DiagnosticMessage>();
                var backgroundTaskCancellationToken = new CancellationTokenSource();
                var backgroundTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Take blocks until a message arrives or the token is cancelled, and
                            // cancellation throws OperationCanceledException, the only way out of
                            // this loop.
                            var message = backgroundTaskDiagnosticQueue.Take(backgroundTaskCancellationToken.Token);
                            HandleDiagnosticMessage(message);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Take any left over messages and output them before exiting the loop
                        while (backgroundTaskDiagnosticQueue.Count > 0)
                        {
                            // Take is called without a token here; the Count check guarantees an
                            // item, since Take on an empty queue that is marked complete would
                            // throw.
                            var lastMessage = backgroundTaskDiagnosticQueue.Take();
                            HandleDiagnosticMessage(lastMessage);
                        }
                    }
                });
                backgroundTask.Start();
                return new DiagnosticPrinterTask(backgroundTaskDiagnosticQueue, backgroundTaskCancellationToken, backgroundTask);
            }

            public void Add(DiagnosticMessage message)
            {
                _backgroundTaskDiagnosticQueue.Add(message);
            }

            /// <summary>
            /// Cancel wakes the blocked Take and CompleteAdding makes later Add calls throw. Wait
            /// then blocks until the remaining messages are printed, so nothing queued before
            /// Dispose is lost.
            /// </summary>
            public void Dispose()
            {
                _backgroundTaskCancellationTokenSource.Cancel();
                _backgroundTaskDiagnosticQueue.CompleteAdding();
                _task.Wait();
            }

            /// <summary>
            /// Errors print in red and every other type in yellow; both go to stderr, not stdout.
            /// </summary>
            internal static void HandleDiagnosticMessage(DiagnosticMessage message)
            {
                if (message.Descriptor.Type == LogMessageType.Error)
                {
                    WriteColor(ConsoleColor.Red, () => Console.Error.WriteLine(message));
                }
                else
                {
                    WriteColor(ConsoleColor.Yellow, () => Console.Error.WriteLine(message));
                }
            }
        }
    }
}
