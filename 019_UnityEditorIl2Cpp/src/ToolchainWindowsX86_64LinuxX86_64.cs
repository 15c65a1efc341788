/*
 * Sets up a Windows x86_64 host toolchain that builds for Linux x86_64, where Initialize fills the
 * path and sysroot fields that GetIl2CppArguments later reads, so Initialize must run first.
 */
using System.Collections.Generic;

namespace UnityEditor.Il2Cpp;

public class ToolchainWindowsX86_64LinuxX86_64 : SysrootLinuxX86_64
{
    public override string Name => base.Name;
    public override string HostPlatform => "Win";
    public override string HostArch => "x86_64";
    public override string TargetPlatform => "Linux";
    public override string TargetArch => "x86_64";

    public override bool Initialize()
    {
        // Here the four properties give EditorRoot/PlatformDependent/Win-x86_64-Linux-x86_64.
        AbsoluteBasePath = EditorRoot.Combine("PlatformDependent", $"{HostPlatform}-{HostArch}-{TargetPlatform}-{TargetArch}");
        AppendPath(AbsoluteBasePath.Combine("bin"));
        SourceSysrootPath = "";
        SysrootPath = ($"{TargetPlatform}.x86_64.Sysroot");
        // This resolves to a sibling folder of the base path, Linux.x86_64.Sysroot/sysroot.
        SysrootReferences = AbsoluteBasePath.Combine("..", $"{TargetPlatform}.x86_64.Sysroot", "sysroot");
        return true;
    }

    /// <summary>
    /// The iterator is lazy, so the fields are read only when the caller enumerates it.
    /// </summary>
    public override IEnumerable<string> GetIl2CppArguments()
    {
        yield return "--cross-compiler-prefix=\"./x86_64-unknown-linux-gnu-\"";
        yield return $"--sysroot-path=\"{SysrootPath}\"";
        yield return $"--sysroot-reference-path=\"{SysrootReferences}\"";
    }
}
