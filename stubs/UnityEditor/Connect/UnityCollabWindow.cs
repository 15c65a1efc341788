// Stand-in for the collaboration window: ShowCollab opens it as the focused window.
namespace UnityEditor.Connect
{
    public class UnityCollabWindow : EditorWindow
    {
        public static void ShowCollab()
        {
            new UnityCollabWindow().Show();
        }
    }
}
