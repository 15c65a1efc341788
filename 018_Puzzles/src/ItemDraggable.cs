/*
 * Item dragged toward one target spot. While dragged, it snaps onto the spot when within
 * snapDistance. A drop there clears any InventorySpot parent, optionally hides or reparents the
 * item, and calls the spot's Execute. Any other drop returns the item to the position recorded in
 * Awake.
 */
using DefaultNamespace;
using UnityEngine;

public class ItemDraggable : DraggableBase
{
    private Vector2 basePosition;

    [SerializeField]
    private bool autoSnap = true;

    [SerializeField]
    private float snapDistance = 1.0f;

    [SerializeField]
    private GameObject itemSpotGameObject;

    [SerializeField]
    private bool setParentOnSnapToSlot = false;
    
    [SerializeField]
    private bool disableOnSnapToSlot = true;

    private IItemSpot itemDropSpot;

    private bool isSnapped;

    private void Awake()
    {
        basePosition = transform.position;
        itemDropSpot = itemSpotGameObject.GetComponent<IItemSpot>();
    }

    void OnEnable()
    {
        // Enabling the item also reactivates its target spot.
        itemSpotGameObject.SetActive(true);
    }

    public void SetSpot(GameObject spot)
    {
        itemSpotGameObject = spot;
        itemDropSpot = spot.GetComponent<IItemSpot>();
    }

    public override void OnDragStart()
    {
        base.OnDragStart();
        // With its own collider off, the item is kept out of raycasts and overlap queries during
        // the drag; the collider comes back only on a missed drop.
        GetComponent<BoxCollider2D>().enabled = false;
        isSnapped = false;
    }

    public override void OnDrag(Vector2 position)
    {
        base.OnDrag(position);

        if (autoSnap && itemSpotGameObject != null)
        {
            float dist = Vector2.Distance(transform.position, itemSpotGameObject.transform.position);
            // Recomputed every frame, so moving away releases the snap.
            isSnapped = dist <= snapDistance;

            if (isSnapped)
            {
                transform.position = itemSpotGameObject.transform.position;
            }
        }
    }

    public override void OnDragEnd()
    {
        base.OnDragEnd();

        // The distance is tested again here, so a drop within snapDistance counts even with
        // autoSnap off.
        if ((isSnapped || Vector2.Distance(transform.position, itemSpotGameObject.transform.position) <= snapDistance) && itemDropSpot != null)
        {
            // An item used from the inventory leaves its spot empty.
            InventorySpot inventorySpot = GetComponentInParent<InventorySpot>();
            if(inventorySpot != null)
                inventorySpot.Clear();
            if(disableOnSnapToSlot)
                gameObject.SetActive(false);
            if(setParentOnSnapToSlot)
                gameObject.transform.SetParent(itemSpotGameObject.transform);            
            
            itemDropSpot.Execute();
        }
        else
        {
            // Restoring the collider lets the item be picked up again.
            transform.position = basePosition;
            GetComponent<BoxCollider2D>().enabled = true;
        }
    }
}
