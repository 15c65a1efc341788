/// <summary>
/// Draggable mask tagged with a RoomState; overrides only DraggableBase's drag-end hook.
/// </summary>
public class MaskDraggable : DraggableBase
{
    public RoomState RoomState { get; }

    public override void OnDragEnd() { }
}
