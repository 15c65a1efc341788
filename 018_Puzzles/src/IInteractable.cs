/// <summary>
/// Contract for a clickable object: an availability flag, a priority and the action itself.
/// </summary>
public interface IInteractable
{
    bool CanInteract { get; }
    int Priority { get; }
    void Interact();
}
