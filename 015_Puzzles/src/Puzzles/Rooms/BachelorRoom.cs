using UnityEngine;

namespace Puzzles.Rooms
{
    public class BachelorRoom : RoomBase
    {
        // vars are referenced in inspector
        public override RoomState RoomState => RoomState.BachelorRoom;
    }
}
