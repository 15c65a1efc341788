/*
 * Keeps the calendar's tearable papers hidden from wake-up, then shows or hides them along with
 * the room.
 */
using UnityEngine;

namespace Puzzles.Rooms
{
	public class DivorcedRoom : RoomBase
	{
		[SerializeField] private Calendar calendar;
		
		public override RoomState RoomState => RoomState.PostDivorceRoom;

		private void Awake()
		{
			calendar.SetTearablePapersVisible(false);
		}

		protected override void OnRoomSetShow(bool show)
		{
			calendar.SetTearablePapersVisible(show);
		}
	}
}
