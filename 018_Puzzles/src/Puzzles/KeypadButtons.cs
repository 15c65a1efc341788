/*
 * A keypad button that shows the hover sprite under the mouse and the normal sprite when the mouse
 * leaves. When interacted with, it reports its number to OnClicked subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Puzzles
{
	public class KeypadButtons : MonoBehaviour, IInteractable
	{
		[SerializeField] private int number;
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private Sprite normalSprite;
		[SerializeField] private Sprite hoverSprite;

		public event Action<int> OnClicked;
		
		public SpriteRenderer SpriteRenderer => spriteRenderer;
		
		private void OnMouseEnter()
		{
			if (hoverSprite)
				spriteRenderer.sprite = hoverSprite;
		}

		private void OnMouseExit()
		{
			// If a sprite is unassigned, the current sprite stays in place.
			if (normalSprite)
				spriteRenderer.sprite = normalSprite;
		}

		public bool CanInteract => enabled;
		public int Priority => 999;
		public void Interact()
		{
			Debug.Log($"INTERACTED WITH NUMBER {number}");
			OnClicked?.Invoke(number);
		}

		/// <summary>
		/// In the editor, fills a missing renderer from this object and adopts its current sprite
		/// as the normal sprite.
		/// </summary>
		private void OnValidate()
		{
			if (spriteRenderer == null)
				spriteRenderer = GetComponent<SpriteRenderer>();
			
			if (spriteRenderer != null && spriteRenderer.sprite != null && normalSprite == null)
				normalSprite = spriteRenderer.sprite;
		}
	}
}
