/*
 * Inventory item that moves between inventory spots and the room. Starting a drag frees its spot
 * and moves it under the current room's holder. Dropping it near an empty InventorySpot parents it
 * to that spot and records it there. With autoSnap on, it jumps to the nearest empty spot while
 * dragged, and that hovered spot is reused on drop.
 */
using System.Linq;
using UnityEngine;

public class InventoryItemDraggable : DraggableBase
{
    [SerializeField] private float snapDistance = 1f;
    [SerializeField] private bool autoSnap = false;
    private InventorySpot currentSpot;
    private InventorySpot hoveredSpot;

    /// <summary>
    /// Resolved on each access from RoomManager's current state, so it follows whichever room is
    /// shown.
    /// </summary>
    private Transform RoomRoot => RoomManager.Instance
        .Get(RoomManager.Instance.CurrentRoomState)
        .Holder.transform;

    public override void OnDragStart() // get away from the inventory
    {
        // An item that is not in a spot keeps its parent and its position.
        if (currentSpot == null)
            return;

        currentSpot.Clear();
        currentSpot = null;

        // detach from spot so it follows drag to room again
        transform.SetParent(RoomRoot);
    }

    public override void OnDrag(Vector2 position)
    {
        Debug.Log("DRAGGING");
        if (autoSnap)
        {
            hoveredSpot = FindNearestEmptySpot(position);
            if (hoveredSpot != null)
            {
                transform.position = (Vector2)hoveredSpot.transform.position;
                return;
            }
        }

        base.OnDrag(position);
    }
    
    public override void OnDragEnd() // if its close to snap 
    {
        // Without a hovered spot, the target is searched around the item's position; if no empty
        // spot is within snapDistance, the item stays where it was dropped.
        InventorySpot target = hoveredSpot ?? FindNearestEmptySpot(transform.position);
        hoveredSpot = null;

        if (target != null)
        {
            SnapToSpot(target);
        }
    }

    private void SnapToSpot(InventorySpot spot) //glue
    {
        currentSpot = spot;
        transform.SetParent(spot.transform);
        transform.position = (Vector2)spot.transform.position;
        spot.AssignItem(this);
    }

    private InventorySpot FindNearestEmptySpot(Vector2 origin)
    {
        var hits = Physics2D.OverlapCircleAll(origin, snapDistance);
        InventorySpot best = null;
        float bestDist = float.MaxValue;
        Debug.Log($"RETURNING {hits.Length} HITS: {(string.Join(", ", hits.Select(x => x.name)))}");

        foreach (var hit in hits)
        {
            if (!hit.TryGetComponent<InventorySpot>(out var spot)) continue;
            // Emptiness is tested with IsEmpty, which looks at both kinds of occupant.
            if (!spot.IsEmpty()) continue;

            float dist = Vector2.Distance(origin, hit.transform.position);
            // Strict less-than keeps the first spot found when two are equally close.
            if (dist < bestDist)
            {
                bestDist = dist;
                best = spot;
            }
        }

        return best;
    }
}
