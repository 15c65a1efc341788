// Stand-in for the editor's tree view control, the base of the audio middleware's picker tree; nothing of it is called.
namespace UnityEditor.IMGUI.Controls
{
    public abstract class TreeView
    {
    }
}
