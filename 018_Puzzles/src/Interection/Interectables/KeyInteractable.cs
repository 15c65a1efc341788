/*
 * A key with top priority that fires its inspector event, unlocks lockIndex on every door and then
 * destroys itself.
 */
using Puzzles;
using UnityEngine;
using UnityEngine.Events;

namespace Interection.Interectables
{
    public class KeyInteractable : MonoBehaviour, IInteractable
    {
        [SerializeField] private UnityEvent OnInteract;
        [SerializeField] private int lockIndex;
        public bool CanInteract { get; private set; } = true;
        public int Priority => 9999;
        
        public void Interact()
        {
            // Cleared first because Destroy only takes effect at the end of the frame.
            CanInteract = false;
            
            OnInteract?.Invoke();
            Door.Unlock(lockIndex);
            Debug.Log("TESST");
            Destroy(gameObject);
        }
    }
}
