/*
 * Five movement values: left, right, up, down, and Override.
 */
namespace Codice.CM.Client.Differences
{
    public enum MovementDirection
    {
        Left,
        Right,
        Up,
        Down,
        Override
    }
}
