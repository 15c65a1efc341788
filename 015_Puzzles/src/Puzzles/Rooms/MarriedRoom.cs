using UnityEngine;

namespace Puzzles.Rooms
{
    public class MarriedRoom : RoomBase
    {
        // vars are referenced in inspector
        public override RoomState RoomState => RoomState.MarriedRoom;
    }
}
