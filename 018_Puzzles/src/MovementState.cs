/// <summary>
/// Kinds of terrain the player can be moving on.
/// </summary>
public enum MovementState
{
    /// <summary>
    /// The explicit values fix each member's integer, so reordering members keeps stored or
    /// serialized values stable.
    /// </summary>
    Ground = 0,
    Tree = 1,
    Vine = 2,
    Water = 3,
}
