using UnityEngine;

/// <summary>
/// Base class for all objects that can be interacted with by the player.
/// Provides hooks for entering/exiting range and a virtual Interact method.
/// </summary>
public abstract class Interactable : MonoBehaviour
{
    [Header("Interact Settings")]
    public float interactRadius = 1.5f;

    /// <summary>
    /// Not written by this class or by the shown callers; derived classes must set it themselves if
    /// they need it.
    /// </summary>
    protected bool playerInRange;

    /// <summary>
    /// Executed when the player interacts with this object.
    /// Must be implemented by derived classes.
    /// </summary>
    public abstract void Interact();

    /// <summary>
    /// Called when the player enters interact range.
    /// </summary>
    public virtual void OnEnterRange()
    {
    }

    /// <summary>
    /// Called when the player exits interact range.
    /// </summary>
    public virtual void OnExitRange()
    {
    }
}
