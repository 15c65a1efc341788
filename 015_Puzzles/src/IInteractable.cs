/// <summary>
/// Contract for clickable objects: an availability flag, a priority and an action.
/// </summary>
public interface IInteractable
{
    bool CanInteract { get; }
    int Priority { get; }

    void Interact();
}
