/*
 * A room with no extra behavior, identified by the teen hood room state.
 */
namespace Puzzles.Rooms
{
	public class TeenRoom : RoomBase
	{
		public override RoomState RoomState => RoomState.TeenHoodRoom;
	}
}
