// Stand-in for the audio middleware's picker tree control.
using UnityEditor.IMGUI.Controls;

public class AkWwiseTreeView : TreeView
{
}
