/*
 * Room bound to RoomState.TeenHoodRoom that keeps RoomBase's default show hook.
 */
using UnityEngine;

namespace Puzzles.Rooms
{
    public class TeenRoom : RoomBase
    {
        public override RoomState RoomState => RoomState.TeenHoodRoom;
    }
}
