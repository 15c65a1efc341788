using UnityEngine;

namespace Puzzles.Rooms
{
    public class ElderRoom : RoomBase
    {
        // vars are referenced in inspector
        public override RoomState RoomState => RoomState.ElderHoodRoom;
    }
}
