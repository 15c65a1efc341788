/*
 * Checks the Windows-to-Linux x86_64 cross toolchain and the Linux x86_64 sysroot against a fixed
 * editor root of "/editor". Each test sets the static SysrootPackage.EditorRoot first, because
 * both types derive every path from it, and then compares the derived paths and IL2CPP arguments
 * as plain strings.
 */
using System.IO;
using System.Linq;
using UnityEditor.Il2Cpp;
using Xunit;

public class ToolchainTests
{
    [Fact]
    public void InitializeSetsPathsUnderEditorRootAndYieldsCrossCompilerArguments()
    {
        // The editor root is static and shared, so it has to be set before the toolchain is built;
        // every expected path below assumes this value.
        SysrootPackage.EditorRoot = new ToolchainPath("/editor");
        var toolchain = new ToolchainWindowsX86_64LinuxX86_64();

        Assert.True(toolchain.Initialize());

        var basePath = Path.Combine("/editor", "PlatformDependent", "Win-x86_64-Linux-x86_64");
        Assert.Equal(basePath, toolchain.AbsoluteBasePath.ToString());
        Assert.Equal(Path.Combine(basePath, "bin"), toolchain.Paths.Single().ToString());
        Assert.Equal("Linux.x86_64.Sysroot", toolchain.SysrootPath);
        // The sysroot reference path climbs from the base path with a literal "..", so it only
        // compares equal as unnormalized text.
        var references = Path.Combine(basePath, "..", "Linux.x86_64.Sysroot", "sysroot");
        Assert.Equal(references, toolchain.SysrootReferences.ToString());
        Assert.Equal(new[]
        {
            "--cross-compiler-prefix=\"./x86_64-unknown-linux-gnu-\"",
            "--sysroot-path=\"Linux.x86_64.Sysroot\"",
            $"--sysroot-reference-path=\"{references}\"",
        }, toolchain.GetIl2CppArguments());
    }

    [Fact]
    public void SysrootArgumentPointsUnderThePackageDirectory()
    {
        SysrootPackage.EditorRoot = new ToolchainPath("/editor");
        var sysroot = new SysrootLinuxX86_64();

        // The tail after the package folder is joined with literal forward slashes rather than
        // Path.Combine, so it is expected in that form.
        Assert.Equal("--tool-chain-path=" + Path.Combine("/editor", "Packages", "Unity.Sysroot.Linux_x86_64")
            + "/x86_64-unknown-linux-gnu/x86_64-unknown-linux-gnu", sysroot.GetIl2CppArguments().Single());
    }
}
