// Stand-in for one object of the audio middleware's project in its picker tree; the parts only name the type.
using UnityEditor.IMGUI.Controls;

public class AkWwiseTreeViewItem : TreeViewItem
{
}
