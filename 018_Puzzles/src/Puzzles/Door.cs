/*
 * Keeps a static registry of every door that has woken, so one call can unlock a padlock index on
 * all of them. A door that is inactive in the hierarchy just hides that padlock, while an active
 * door plays the padlock's break animation and shakes. A door can be clicked only while its locks
 * are hidden, and each click is passed on to the OnInteract subscribers.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace;
using DG.Tweening;
using UnityEngine;

namespace Puzzles
{
    public class Door : MonoBehaviour, IInteractable
    {
        [SerializeField] private Padlock[] locks;
        [SerializeField] private AnimationCurve invertedCurve;
        
        /// <summary>
        /// The list is static, so it lives across scenes; each door removes itself when destroyed.
        /// </summary>
        private static List<Door> _allDoors = new List<Door>();
        
        private bool isLockedVisible = false;
        public bool CanInteract => !isLockedVisible;
        public int Priority => 0;
        public event Action OnInteract;
        
        private void Awake()
        {
            _allDoors.Add(this);
        }
        
        public static void Unlock(int index)
        {
            foreach (var door in _allDoors)
                door.UnlockInternal(index);
        }
        
        private void UnlockInternal(int index)
        {
            if (!gameObject.activeInHierarchy)
            {
                // Indexing throws if this door has fewer padlocks than index plus one.
                locks[index].gameObject.SetActive(false);
                return;
            }
            
            locks[index].StartBreakAnimation();
            // Shakes by 0.05 units for two seconds, with vibrato 10 and randomness 90, and
            // invertedCurve eases the shake over time.
            transform
                .DOShakePosition(2f, 0.05f, 10, 90, false, true)
                .SetEase(invertedCurve);
        }
        
        public void StartAppearAnimation()
        {
            foreach (var l in locks)
                l.StartAppearAnimation();
            
            transform
                .DOShakePosition(5f, 0.05f, 10, 90, false, true);
        }

        public void SetShowLock(bool show)
        {
            isLockedVisible = show;
            Debug.Log(show);
            foreach (var l in locks)
                l.gameObject.SetActive(show);
        }
        
        public void Interact()
        {
            OnInteract?.Invoke();
        }
        
        private void OnDestroy()
        {
            _allDoors.Remove(this);
        }
    }
}
