/*
 * A room with no extra behavior, identified by the bachelor room state.
 */
namespace Puzzles.Rooms
{
	public class BachelorRoom : RoomBase
	{
		public override RoomState RoomState => RoomState.BachelorRoom;
	}
}
