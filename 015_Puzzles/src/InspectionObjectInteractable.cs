/*
 * Interactable for an inspection object, with get-only availability and priority and separate
 * calls to enable or disable the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class InspectionObjectInteractable : MonoBehaviour, IInteractable
{
    // vars are referenced in inspector
    public bool CanInteract { get; }
    public int Priority { get; }
    
    public void Interact()
    {
    }

    public void ObjectDisabler()
    {
    }


    public void ObjectEnabler()
    {
    }
}
