/*
 * Abstract base for objects in an interaction radius. Subclasses implement Interact and may
 * override the empty enter-range and exit-range hooks.
 */
using UnityEngine;

public abstract class Interactable : MonoBehaviour
{
    [Header("Interact Settings")]
    public float interactRadius = 1.2f;

    protected bool playerInRange;

    public abstract void Interact();

    public virtual void OnEnterRange() { }
    public virtual void OnExitRange() { }
}
