/*
 * Interactable that hides its own GameObject when clicked. Its default priority of -99 lets other
 * interactables under the pointer take precedence.
 */
using UnityEngine;

public class InspectionObjectInteractable : MonoBehaviour, IInteractable
{
    [SerializeField]
    private int interactionPriority = -99;

    public bool CanInteract => enabled;
    public int Priority => interactionPriority;
    
    public void Interact()
    {        
        ObjectDisabler();
    }

    public void ObjectDisabler()
    {
        gameObject.SetActive(false);
    }
    
    public void ObjectEnabler()
    {
        gameObject.SetActive(true);
    }
}
