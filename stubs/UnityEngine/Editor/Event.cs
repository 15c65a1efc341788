// Stand-in for the engine's GUI event: the host sets the current one (a repaint, or a mouse press at a point)
// before it calls the GUI code.
namespace UnityEngine
{
    public class Event
    {
        public static Event current;

        public EventType type;
        public Vector2 mousePosition;
    }
}
