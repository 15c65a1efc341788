/// <summary>
/// Identifies each room, listed from the baby room to the elder room.
/// </summary>
public enum RoomState
{
	BabyRoom,
	TeenHoodRoom,
	BachelorRoom,
	MarriedRoom,
	PostDivorceRoom,
	ElderHoodRoom,
}
