/// <summary>
/// Contract for a spot that performs its action through Execute.
/// </summary>
public interface IItemSpot
{
    void Execute();
}
