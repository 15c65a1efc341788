// Stand-in for the editor's list of build platforms.
namespace UnityEditor
{
    public enum BuildTarget
    {
        StandaloneWindows,
        StandaloneOSX,
        StandaloneLinux64,
        iOS,
        Android
    }
}
