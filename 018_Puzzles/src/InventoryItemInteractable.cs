using UnityEngine;

public class InventoryItemInteractable : MonoBehaviour, IInteractable
{

    [SerializeField]
    private GameObject inventoryItemPrefab;

    [SerializeField]
    private int interactionPriority = 0;
    
    public bool CanInteract => enabled;
    public int Priority => interactionPriority;

    private void Awake()
    {
        // The inventory copy stays hidden until it is picked up.
        inventoryItemPrefab.SetActive(false);
    }

    public void Interact()
    {
        InventorySpot freeSpot = InventoryManager.Instance.GetFirstEmptySpot();
        
        // With the inventory full the world object stays, so the item can be picked up later.
        if (freeSpot == null)
        {
            Debug.LogWarning("No empty inventory spot available!");
            return;
        }
        
        gameObject.SetActive(false);
        inventoryItemPrefab.transform.SetParent(freeSpot.transform);
        inventoryItemPrefab.transform.position = freeSpot.transform.position;

        ItemDraggable itemDraggable = inventoryItemPrefab.GetComponent<ItemDraggable>();
        if (itemDraggable != null)
        {
            // Only an ItemDraggable is assigned to the spot here; the item is shown even when that
            // component is missing.
            freeSpot.AssignItem(itemDraggable);
        }
        else
        {
            Debug.LogWarning("Inventory prefab is missing ItemDraggable component!");
        }
        inventoryItemPrefab.SetActive(true);
    }
}
