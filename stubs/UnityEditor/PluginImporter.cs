// Stand-in for the editor's import settings of a native plug-in file; the parts only name the type.
namespace UnityEditor
{
    public class PluginImporter
    {
    }
}
