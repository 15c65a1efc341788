/*
 * Interactable for an inventory item. It implements IInteractable with get-only availability and
 * priority and an Interact entry point.
 */
using UnityEngine;

public class InventoryItemInteractable : MonoBehaviour, IInteractable
{
    public bool CanInteract { get; }
    public int Priority { get; }
    
    public void Interact()
    {

    }

    #region MonoBehaviour

    #endregion

    #region Interactable

    #endregion

    #region Logic

    #endregion
}
