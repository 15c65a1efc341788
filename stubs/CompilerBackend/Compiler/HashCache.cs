// Stand-in for the compiler's runtime hash cache (the per-method hashes that the compiler writes for the editor).
// The command line only creates them; the stand-in keeps the folder and the writer it was given.
using System;

namespace Burst.Compiler.IL.Hashing.CacheRuntime
{
    public sealed class HashCacheLoader
    {
        public HashCacheLoader(string folder, bool enableJit)
        {
            Folder = folder;
            EnableJit = enableJit;
        }

        public string Folder { get; }
        public bool EnableJit { get; }
    }

    public sealed class HashCacheAssemblyStore
    {
        public HashCacheAssemblyStore(HashCacheLoader loader, Func<string, string> writer)
        {
            Loader = loader;
            Writer = writer;
        }

        public HashCacheLoader Loader { get; }
        public Func<string, string> Writer { get; }
    }
}
