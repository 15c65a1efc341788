// Stand-in for the editor's sysroot/toolchain package base class (UnityEditor.Il2Cpp.SysrootPackage),
// which is not in the repo: only the members that 019 and 022 call.
using System;
using System.Collections.Generic;

namespace UnityEditor.Il2Cpp
{
    public class SysrootPackage
    {
        public static ToolchainPath EditorRoot { get; set; } = new ToolchainPath(AppDomain.CurrentDomain.BaseDirectory);

        public readonly List<ToolchainPath> Paths = new List<ToolchainPath>();

        public virtual string Name => GetType().Name;
        public virtual string HostPlatform => Environment.OSVersion.Platform == PlatformID.Win32NT ? "Win" : "Linux";
        public virtual string HostArch => Environment.Is64BitOperatingSystem ? "x86_64" : "x86";
        public virtual string TargetPlatform => HostPlatform;
        public virtual string TargetArch => HostArch;

        public ToolchainPath AbsoluteBasePath { get; set; }
        public ToolchainPath SysrootReferences { get; set; }
        public string SourceSysrootPath { get; set; }
        public string SysrootPath { get; set; }

        public virtual bool Initialize() => true;

        public virtual IEnumerable<string> GetIl2CppArguments() { yield break; }

        public virtual string GetPackageDirectory() => EditorRoot.Combine("Packages", Name).ToString();

        public void AppendPath(ToolchainPath path) => Paths.Add(path);
    }
}
