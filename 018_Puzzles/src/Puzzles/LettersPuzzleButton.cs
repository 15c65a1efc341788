/*
 * An up or down arrow for one letter slot. Interacting passes the button itself to subscribers,
 * which read its Index and IsUp.
 */
using System;
using DefaultNamespace;
using UnityEngine;

namespace Puzzles
{
	public class LettersPuzzleButton : MonoBehaviour, IInteractable
	{
		[SerializeField] private int index;
		[SerializeField] private bool isUp;
		
		public bool CanInteract => enabled;
		public int Priority => 99;
		public int Index => index;
		public bool IsUp => isUp;

		public event Action<LettersPuzzleButton> OnClicked;

		public void Interact()
		{
			OnClicked?.Invoke(this);
		}
	}
}
