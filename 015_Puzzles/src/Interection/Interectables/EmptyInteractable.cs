/*
 * Satisfies IInteractable with get-only availability and priority and an Interact call.
 */
using UnityEngine;

namespace Interection.Interectables
{
    public class EmptyInteractable : MonoBehaviour, IInteractable
    {
        // vars are referenced in inspector
        public bool CanInteract { get; }
        public int Priority { get; }
        public void Interact()
        {
        }
    }
}
