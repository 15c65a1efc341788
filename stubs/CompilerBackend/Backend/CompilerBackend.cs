// Stand-in for the native code generator's backends. No machine code is generated: a backend hands out target machines,
// contexts and modules that record what they hold, so the callers' steps run.
using System.Collections.Generic;
using Unity.Burst;

namespace Burst.Backend
{
    public abstract class ExtendedCompilerBackend
    {
        public abstract string Name { get; }
    }

    public sealed class StandardCompilerBackend : ExtendedCompilerBackend
    {
        static readonly Dictionary<string, StandardCompilerBackend> Singletons = new Dictionary<string, StandardCompilerBackend>();

        readonly string _name;

        StandardCompilerBackend(string name)
        {
            _name = name;
        }

        public override string Name => _name;

        public static StandardCompilerBackend GetSingleton(string name)
        {
            lock (Singletons)
            {
                name = name ?? "default";
                if (!Singletons.TryGetValue(name, out var backend))
                {
                    backend = new StandardCompilerBackend(name);
                    Singletons.Add(name, backend);
                }
                return backend;
            }
        }

        public TargetMachine CreateTargetMachine(TargetPlatform platform, TargetCpu cpu, bool isForJit, ObjectFormat objectFormat, FloatPrecision floatPrecision, int optimizationLevel, FloatMode floatMode)
        {
            return new TargetMachine(platform, cpu, objectFormat, 8);
        }

        public BackendContext CreateContext() => new BackendContext();

        public BackendModule BeginModule(BackendContext context, string name)
        {
            var module = new BackendModule(name);
            context.Modules.Add(module);
            return module;
        }

        public void EndModule(BackendModule module)
        {
            module.Ended = true;
        }

        public void DestroyContext(BackendContext context)
        {
            context.Modules.Clear();
        }
    }

    /// <summary>A backend placed in front of another one; compilation goes through to <see cref="NextBackend"/>.</summary>
    public sealed class ChainCompilerBackend : ExtendedCompilerBackend
    {
        public ChainCompilerBackend(ExtendedCompilerBackend nextBackend)
        {
            NextBackend = nextBackend;
        }

        public ExtendedCompilerBackend NextBackend { get; }

        public override string Name => NextBackend.Name;
    }

    public sealed class TargetMachine
    {
        public TargetMachine(TargetPlatform platform, TargetCpu cpu, ObjectFormat objectFormat, int pointerSize)
        {
            Platform = platform;
            Cpu = cpu;
            ObjectFormat = objectFormat;
            PointerSize = cpu == TargetCpu.ARMV7A_NEON32 || cpu.IsX86() ? 4 : pointerSize;
        }

        public TargetPlatform Platform { get; }
        public TargetCpu Cpu { get; }
        public ObjectFormat ObjectFormat { get; }
        public int PointerSize { get; }
    }

    public sealed class BackendContext
    {
        public readonly List<BackendModule> Modules = new List<BackendModule>();
    }

    /// <summary>A module of compiled functions: one line for each function, in the order they were added.</summary>
    public sealed class BackendModule
    {
        public BackendModule(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Ended { get; set; }
        public readonly List<string> Lines = new List<string>();
    }
}
