/*
 * Room for RoomState.PostDivorceRoom that overrides the show hook RoomBase.SetShow calls.
 */
using UnityEngine;

namespace Puzzles.Rooms
{
    public class DivorcedRoom : RoomBase
    {
        public override RoomState RoomState => RoomState.PostDivorceRoom;


        protected override void OnRoomSetShow(bool show) { }
    }
}
