using UnityEngine;

namespace Puzzles.Rooms
{
    public class BabyRoom : RoomBase
    {
        // vars are referenced in inspector
        public override RoomState RoomState => RoomState.BabyRoom;
    }
}
