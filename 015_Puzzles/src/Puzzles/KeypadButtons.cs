/*
 * Single keypad button that can be interacted with. It has an OnClicked event carrying an int, a
 * SpriteRenderer property and get-only availability and priority.
 */
using System;
using UnityEngine;

namespace Puzzles
{
    public class KeypadButtons : MonoBehaviour, IInteractable
    {
        // vars are referenced in inspector

        public event Action<int> OnClicked;

        #region Components

        public SpriteRenderer SpriteRenderer { get; }

        #endregion


        public bool CanInteract { get; }

        public int Priority { get; }

        public void Interact()
        {
        }

        #region MonoBehaviour

        #endregion
    }
}
