/// <summary>
/// Survives scene loads: whether the level being loaded is a restart of the same run.
/// </summary>
public static class GameState
{
    public static bool IsRestart;
}
