/*
 * A pickup that, on its first interaction, hides itself and asks the masks manager to show the
 * mask for its room state.
 */
using DefaultNamespace;
using UnityEngine;

namespace Interection.Interectables
{
    public class AddMaskInteractable : MonoBehaviour, IInteractable
    {
        [SerializeField] private RoomState roomState;
        [SerializeField] private int interactionPriority = 99;
        [SerializeField] private MasksManager masksManager;
        
        public bool CanInteract => enabled;
        public int Priority => interactionPriority;
        
        bool hasInteracted = false;
        
        public void Interact()
        {
            // The flag makes every later call do nothing, even if the object is activated again.
            if (hasInteracted)
                return;
            
            hasInteracted = true;
            gameObject.SetActive(false);
            masksManager.SetMaskEnabled(roomState, true);
        }
    }
}
