// Stand-in for the engine's ways a GUI control takes keyboard focus.
namespace UnityEngine
{
    public enum FocusType
    {
        Passive,
        Keyboard
    }
}
