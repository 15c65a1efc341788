/*
 * Door interactable with an OnInteract event, a static Unlock that takes an index rather than
 * acting on one door, an appear animation call and a flag to show or hide its lock.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Puzzles
{
    public class Door : MonoBehaviour, IInteractable
    {
        // vars are referenced in inspector

        public bool CanInteract { get; }
        public int Priority { get; }
        public event Action OnInteract;

        public static void Unlock(int index)
        {
        }

        public void StartAppearAnimation()
        {
        }

        public void SetShowLock(bool show)
        {
        }

        public void Interact()
        {
        }
    }
}
