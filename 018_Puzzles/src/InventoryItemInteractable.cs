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
        // The world object hides even when the inventory is full, and the item is then not placed
        // anywhere.
        gameObject.SetActive(false);

        InventorySpot freeSpot = InventoryManager.Instance.GetFirstEmptySpot();
        
        if (freeSpot == null)
        {
            Debug.LogWarning("No empty inventory spot available!");
            return;
        }
        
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
