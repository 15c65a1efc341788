/*
 * Interactable with get-only availability and priority, an Interact entry point and a separate
 * ObjectEnabler call.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ObjectEnablerInteractable : MonoBehaviour, IInteractable
{
    public bool CanInteract { get; }
    public int Priority { get; }
    public void Interact()
    {

    } 

    public void ObjectEnabler()
    {
    }
    
}
