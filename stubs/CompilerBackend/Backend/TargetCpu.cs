// Stand-in for the native compiler backend's target description: the CPU targets, platforms and object formats
// that the command line names, with the family checks it calls.
namespace Burst.Backend
{
    public enum TargetCpu
    {
        Auto,
        X86_SSE2,
        X86_SSE4,
        X64_SSE2,
        X64_SSE4,
        AVX,
        AVX2,
        ARMV7A_NEON32,
        ARMV8A_AARCH64,
    }

    public enum TargetPlatform
    {
        Windows,
        MacOS,
        Linux,
        Android,
        iOS,
    }

    public enum ObjectFormat
    {
        Elf,
        MachO,
        Coff,
    }

    public static class TargetCpuExtensions
    {
        public static bool IsX86(this TargetCpu cpu) => cpu == TargetCpu.X86_SSE2 || cpu == TargetCpu.X86_SSE4;

        public static bool IsX64(this TargetCpu cpu) => cpu >= TargetCpu.X64_SSE2 && cpu <= TargetCpu.AVX2;

        public static bool IsArm(this TargetCpu cpu) => cpu == TargetCpu.ARMV7A_NEON32 || cpu == TargetCpu.ARMV8A_AARCH64;

        /// <summary>Code needing <paramref name="required"/> runs on <paramref name="target"/> when both are of one family and the target is at least as capable.</summary>
        public static bool IsCompatibleWithCompilationTarget(this TargetCpu required, TargetCpu target)
        {
            var sameFamily = (required.IsX86() && (target.IsX86() || target.IsX64())) || (required.IsX64() && target.IsX64()) || (required.IsArm() && target.IsArm());
            return sameFamily && required <= target;
        }
    }
}
