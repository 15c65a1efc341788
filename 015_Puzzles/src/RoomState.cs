/// <summary>
/// Rooms in declared order; BabyRoom is 0 and the default value.
/// </summary>
public enum RoomState
{
    BabyRoom,
    TeenHoodRoom,
    BachelorRoom,
    MarriedRoom,
    PostDivorceRoom,
    ElderHoodRoom
}
