/*
 * An interactable whose action does nothing. Its default priority is -99, and it can interact only
 * while enabled.
 */
using UnityEngine;

namespace Interection.Interectables
{
    public class EmptyInteractable : MonoBehaviour, IInteractable
    {
        [SerializeField] private int interactionPriority = -99;
        
        public bool CanInteract => enabled;
        public int Priority => interactionPriority;
        public void Interact()
        {
        }
    }
}
