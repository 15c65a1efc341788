// Stand-in for the engine's GUI event kinds.
namespace UnityEngine
{
    public enum EventType
    {
        Repaint,
        Layout,
        MouseDown,
        MouseUp
    }
}
