/*
 * Draggable that, when dropped, moves every other member of its group to its own position; it
 * joins a group only when ForceRegiser is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class SharedObjectsDraggable : DraggableBase
{
    public string groupID;

    public void ForceRegiser() => Register();
    private void Register()
    {
        if (!string.IsNullOrEmpty(groupID))
            DragGroupRegistry.Register(groupID, this);
    }

    public override void OnDragEnd()
    {        
        // An empty groupID skips the sync.
        if (!string.IsNullOrEmpty(groupID))
        {
            List<SharedObjectsDraggable> group = DragGroupRegistry.GetGroup(groupID);
            foreach (SharedObjectsDraggable obj in group)
                if (obj != this)
                    obj.transform.position = transform.position;
        }
    }
}
