/*
 * Key interactable that implements IInteractable with get-only availability and priority and an
 * Interact entry point.
 */
using UnityEngine;

namespace Interection.Interectables
{
    public class KeyInteractable : MonoBehaviour, IInteractable
    {
        // vars are referenced in inspector

        public bool CanInteract { get; }
        public int Priority { get; }
        public void Interact()
        {
        }
    }
}
