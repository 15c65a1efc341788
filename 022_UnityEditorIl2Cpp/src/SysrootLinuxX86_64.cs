/*
 * Describes a Linux x64 sysroot package and turns its install location into the one il2cpp
 * argument that points the tool chain there.
 */
using System.Collections.Generic;

namespace UnityEditor.Il2Cpp
{
    public class SysrootLinuxX86_64 : SysrootPackage
    {
        public override string Name
        {
            get { return "Unity.Sysroot.Linux_x86_64"; }
        }

        public override string TargetPlatform
        {
            get { return "Linux"; }
        }

        public override string TargetArch
        {
            get { return "X64"; }
        }

        // e.g. ./SysrootLinuxX86_64/x86_64-unknown-linux-gnu/x86_64-unknown-linux-gnu
        public string SysrootInstallDirectory()
        {
            return GetPackageDirectory() + "/x86_64-unknown-linux-gnu/x86_64-unknown-linux-gnu";
        }

        public override IEnumerable<string> GetIl2CppArguments()
        {
            // Being an iterator, this recomputes the directory each time the sequence is
            // enumerated and yields just one argument.
            yield return "--tool-chain-path=" + SysrootInstallDirectory();
        }
    }
}
