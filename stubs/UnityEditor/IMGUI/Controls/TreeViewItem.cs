// Stand-in for one row of the editor's tree view, the base of the audio middleware's tree items.
namespace UnityEditor.IMGUI.Controls
{
    public class TreeViewItem
    {
    }
}
