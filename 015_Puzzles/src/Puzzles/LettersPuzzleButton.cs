/*
 * Letter button that can be interacted with. It exposes its Index, an up-or-down state and an
 * OnClicked event that passes the button itself.
 */
using System;
using UnityEngine;

namespace Puzzles
{
    public class LettersPuzzleButton : MonoBehaviour, IInteractable
    {
        // vars are referenced in inspector

        public bool CanInteract { get; }
        public int Priority { get; }
        public int Index { get; }
        public bool IsUp { get; }
        public event Action<LettersPuzzleButton> OnClicked;

        public void Interact()
        {
        }
    }
}
