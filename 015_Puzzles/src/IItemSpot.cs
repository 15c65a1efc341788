/// <summary>
/// Contract for a spot that runs its logic through one Execute call.
/// </summary>
public interface IItemSpot
{
    void Execute();
}
