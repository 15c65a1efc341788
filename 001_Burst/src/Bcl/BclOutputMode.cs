namespace Burst.Bcl
{
    /// <summary>
    /// The output mode after compiling.
    /// </summary>
    public enum BclOutputMode
    {
        /// <summary>
        /// The default output mode, producing a single static library/object file with
        /// all jobs compiled, with or without embedded references, according to the options.
        /// </summary>
        SingleLibrary,

        /// <summary>
        /// When this flag is set, it will produce 1 library per root assembly/job.
        /// In that case, <see cref="BclOptions.IncludeRootAssemblyReferences"/> must be false.
        /// </summary>
        LibraryPerJob,
    }
}
