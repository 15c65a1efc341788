/*
 * Interactable component with get-only availability and priority properties and an Interact entry
 * point.
 */
using DefaultNamespace;
using UnityEditor;
using UnityEngine;

namespace Interection.Interectables
{
    public class AddMaskInteractable : MonoBehaviour, IInteractable
    {
        public bool CanInteract { get; }
        public int Priority { get; }
        public void Interact()
        {
        }
    }
}
