using UnityEngine;

public class ObjectEnablerInteractable : MonoBehaviour, IInteractable
{
    [SerializeField]
    private GameObject objectToBeActive;

    [SerializeField]
    private int interactionPriority = 0;
    
    public bool CanInteract => enabled;
    public int Priority => interactionPriority;
    
    /// <summary>
    /// Only activates the target; repeated clicks have no further effect.
    /// </summary>
    public void Interact()
    {
        ObjectEnabler();
    }

    public void ObjectEnabler()
    {
        objectToBeActive.SetActive(true);
    }
}
