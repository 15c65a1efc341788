/*
 * Draggable that belongs to a named group through groupID and overrides only the drag-end hook.
 */
using UnityEditor;
using UnityEngine;

public class SharedObjectsDraggable : DraggableBase
{
    public string groupID;
    
    public void ForceRegiser()
    {
    }


    

    public override void OnDragEnd() { }
}
